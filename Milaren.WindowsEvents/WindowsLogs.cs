/*
 * Reads Windows event log records newest first, filtered by provider names, severity levels and an
 * optional earliest creation time, all built into one XPath query, then filtered again in memory
 * by substring searches over each record's property values. The convenience overloads wrap single
 * strings into one-element arrays and forward to the main GetEventLogs. That method builds the
 * query with BuildLogQuery, reads records with EventLogReader, tests each with EventMatchesSearch,
 * then applies start/take paging. Kept records are returned in a list without being disposed, so
 * the caller owns them; the others are disposed as the loop passes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;

namespace Milaren.WindowsEvents
{
    public static class WindowsLogs
    {
        /// <summary>
        /// Values are single bits so callers can combine them; for example Error | Warning (6)
        /// selects both levels. A value with no known bit set adds no level clause, so every level
        /// is returned.
        /// </summary>
        [FlagsAttribute]
        public enum EventLogLevel
        {
            Critical = 1 << 0,
            Error = 1 << 1,
            Warning = 1 << 2,
            Information = 1 << 3,
            Verbose = 1 << 4,
        }

        /// <summary>
        /// Each member is turned into a log name through EventLogStoreDescriptions.
        /// </summary>
        public enum EventLogStore
        {
            Application,
            Security,
            Setup,
            System,
            ForwardedEvents
        }

        public static IEnumerable<EventRecord> GetEventLogs(EventLogLevel logLevel, EventLogStore logStore, string logSource, string search, int start = 0, int? take = null)
        {
            return GetEventLogs(logLevel, logStore, new string[] { logSource }, new string[] { search }, start: start, take: take);
        }

        public static IEnumerable<EventRecord> GetEventLogs(EventLogLevel logLevel, EventLogStore logStore, string[] logSources, string search, int start = 0, int? take = null)
        {
            return GetEventLogs(logLevel, logStore, logSources, new string[] { search }, start: start, take: take);
        }

        /// <summary>
        /// And needs every search term to occur in the record; Or needs at least one. Neither
        /// matters when the search array is empty.
        /// </summary>
        public enum SearchType
        {
            And,
            Or,
        }

        public static IEnumerable<EventRecord> GetEventLogs(EventLogLevel logLevel, EventLogStore logStore, string logSource, string[] searches, SearchType searchType = SearchType.And, int start = 0, int? take = null)
        {
            return GetEventLogs(logLevel, logStore, new string[] { logSource }, searches, searchType, start: start, take: take);
        }

        public static IEnumerable<EventRecord> GetEventLogs(EventLogLevel logLevel, EventLogStore logStore, string[] logSources, string[] searches, SearchType searchType, DateTime from, int? take = null)
        {
            // Passes start 0, so nothing is skipped before taking results.
            return GetEventLogs(logLevel, logStore, logSources, searches, searchType, 0, from, take);
        }

        /// <param name="start">Starting position in resultset (0-based)</param>
        /// <param name="take">Maximum number of results to fetch</param>
        public static IEnumerable<EventRecord> GetEventLogs(
            EventLogLevel logLevel,
            EventLogStore logStore,
            string[] logSources,
            string[] searches,
            SearchType searchType = SearchType.And,
            int start = 0,
            DateTime? from = null,
            int? take = null)
        {
            // Negative start is clamped to 0 and negative take to 0. A take of 0 or null means no
            // limit, because the limit check below uses take > 0.
            if (start < 0)
            {
                start = 0;
            }

            if (take.HasValue && take.Value < 0)
            {
                take = 0;
            }

            var result = new List<EventRecord>();

            var queryXpath = BuildLogQuery(logLevel, logSources, from);

            // ReverseDirection makes the reader return newest events first, so start and take page
            // back from the most recent record.
            var eventLogQuery = new EventLogQuery(EventLogStoreDescriptions[logStore], PathType.LogName, queryXpath) { ReverseDirection = true };

            EventLogReader logReader;
            try
            {
                logReader = new EventLogReader(eventQuery: eventLogQuery);
            }
            catch (EventLogNotFoundException)
            {
                throw;
            }

            // Counts matching records only, both skipped and kept. For example, with start 2 and
            // take 3, the first two matches are disposed, the next three are added, and the sixth
            // match ends the loop.
            int count = 0;

            var eventRecord = logReader.ReadEvent();
            while (eventRecord != null)
            {
                var searchMatch = EventMatchesSearch(eventRecord, searches, searchType);

                if (searchMatch)
                {
                    if (count < start)
                    {
                        searchMatch = false;
                        count++;
                    }
                    else
                    {
                        // The limit is checked only on a match past start, so reading stops at the
                        // first extra match instead of scanning the rest of the log.
                        if (take > 0 && result.Count >= take)
                        {
                            eventRecord.Dispose();
                            break;
                        }
                    }
                }

                // Skipped records had searchMatch cleared above, so they reach the dispose branch
                // like non-matching ones.
                if (searchMatch)
                {
                    result.Add(eventRecord);
                    count++;
                }
                else
                {
                    eventRecord.Dispose();
                }

                eventRecord = logReader.ReadEvent();
            }

            logReader.Dispose();
            return result;
        }

        private static string BuildLogQuery(EventLogLevel logLevel, string[] logSources, DateTime? from)
        {
            string logSourceQuery = null;

            if (logSources?.Length > 0)
            {
                var sb = new StringBuilder();

                sb.Append("Provider[");
                for (var i = 0; i < logSources.Length; i++)
                {
                    sb.Append("@Name=" + QuoteXPathLiteral(logSources[i]));
                    if (i != logSources.Length - 1)
                    {
                        sb.Append(" or ");
                    }
                }
                sb.Append("]");

                logSourceQuery = sb.ToString();
            }

            var logLevelsPossible = new List<string>();

            // GetValues returns the members in ascending value order, so the level clauses run
            // from Critical to Verbose.
            foreach (EventLogLevel enumLogLevel in Enum.GetValues(typeof(EventLogLevel)))
            {
                if (logLevel.HasFlag(enumLogLevel))
                {
                    logLevelsPossible.Add(EventLogLevelDescriptions[enumLogLevel]);
                }
            }

            // The parentheses keep this "or" chain from mixing with the "and" that joins the
            // parts.
            var logLevelQuery = logLevelsPossible.Count == 0 ? null : "(" + string.Join(" or ", logLevelsPossible) + ")";

            // The time is converted to UTC and written in round-trip ISO 8601 form, so it compares
            // with the UTC SystemTime attribute.
            var fromQuery = from.HasValue ? string.Format("TimeCreated[@SystemTime >= '{0}']", from.Value.ToUniversalTime().ToString("o")) : null;

            var xpathquery = new StringBuilder();

            xpathquery.Append("*");

            if (logSourceQuery != null || logLevelQuery != null || fromQuery != null)
            {
                xpathquery.Append("[System[");

                var queryParts = new List<string>();
                if (logSourceQuery != null)
                {
                    queryParts.Add(logSourceQuery);
                }

                if (logLevelQuery != null)
                {
                    queryParts.Add(logLevelQuery);
                }

                if (fromQuery != null)
                {
                    queryParts.Add(fromQuery);
                }

                xpathquery.Append(string.Join(" and ", queryParts) + "]]");
            }

            return xpathquery.ToString();
        }

        /// <summary>
        /// XPath 1.0 literals have no escape, so the delimiter is a quote that the value does not
        /// contain; for example, O'Brien becomes "O'Brien". A null value becomes an empty literal.
        /// </summary>
        private static string QuoteXPathLiteral(string value)
        {
            if (value == null)
            {
                return "''";
            }

            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }

            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }

            // When both quote kinds occur, single quotes are removed and the rest is wrapped in
            // single quotes.
            return "'" + value.Replace("'", string.Empty) + "'";
        }

        private static readonly Dictionary<EventLogStore, string> EventLogStoreDescriptions = new Dictionary<EventLogStore, string>
        {
            { EventLogStore.Application,     "Application" },
            { EventLogStore.Security,        "Security" },
            { EventLogStore.Setup,           "Setup" },
            { EventLogStore.System,          "System" },
            { EventLogStore.ForwardedEvents, "ForwardedEvents" }
        };

        /// <summary>
        /// Information also matches Level=0, so events recorded at level 0 are returned with
        /// Information.
        /// </summary>
        private static readonly Dictionary<EventLogLevel, string> EventLogLevelDescriptions = new Dictionary<EventLogLevel, string>
        {
            { EventLogLevel.Critical,    "Level=1" },
            { EventLogLevel.Error,       "Level=2" },
            { EventLogLevel.Warning,     "Level=3" },
            { EventLogLevel.Information, "Level=4 or Level=0" },
            { EventLogLevel.Verbose,     "Level=5" }
        };

        /// <summary>
        /// Joins every property value with spaces and looks for each term with an
        /// invariant-culture, case-insensitive substring search. The result starts true for And and
        /// false for Or, and the loop stops at the first term that settles it. For example, with Or
        /// and {"x","y"}, a text containing only "y" becomes true on the second term. Because of
        /// the joining, a term can match across two neighbouring properties.
        /// </summary>
        private static bool EventMatchesSearch(EventRecord eventRecord,  string[] searches, SearchType searchType)
        {
            var searchMatch = true;

            // An empty search array leaves the result true, so every record passes.
            if (searches.Length > 0)
            {
                searchMatch = searchType == SearchType.And;

                var eventRecordString = new StringBuilder();

                for (var i = 0; i < eventRecord.Properties.Count; i++)
                {
                    // A null property value adds nothing except its separating space.
                    eventRecordString.Append(eventRecord.Properties[i].Value?.ToString());
                    if (i != eventRecord.Properties.Count - 1)
                    {
                        eventRecordString.Append(" ");
                    }
                }

                var eventRecordSearchString = eventRecordString.ToString();

                for (var i = 0; i < searches.Length; i++)
                {
                    bool currentSearchMatch = eventRecordSearchString.IndexOf(searches[i], StringComparison.InvariantCultureIgnoreCase) >= 0;

                    if (searchType == SearchType.And && !currentSearchMatch)
                    {
                        searchMatch = false;
                        break;
                    }

                    if (searchType == SearchType.Or && currentSearchMatch)
                    {
                        searchMatch = true;
                        break;
                    }
                }
            }

            return searchMatch;
        }
    }
}
