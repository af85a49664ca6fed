"""Stand-in for the Milaren metrics ingestion endpoint (index.php?rm=milaren_gen204_json_record), not the real one.
Accepts a posted metric {"name": ..., "data": {...}} (what MetricsSender sends), keeps each in its own file
in DATA and answers 204; a post that is no such metric gets 400.
The product reaches it through the registry value MetricsEndpoint under Software\\Milaren\\Milaren Tools,
e.g. http://127.0.0.1:8808/index.php?rm=milaren_gen204_json_record"""
import json, os, time, uuid
from urllib.parse import parse_qs, urlsplit

DATA = "stub-data/metrics"


def record(request, match):
    query = parse_qs(urlsplit(request.path).query)
    try:
        metric = json.loads(request.body.decode("utf-8"))
        valid = (query.get("rm") == ["milaren_gen204_json_record"] and isinstance(metric, dict)
                 and isinstance(metric.get("name"), str) and isinstance(metric.get("data"), dict))
    except ValueError:
        valid = False
    if not valid:
        return 400, {"Content-Type": "text/plain"}, b"not a metric record"
    name = "%d-%s.json" % (time.time() * 1000, uuid.uuid4().hex)
    with open(os.path.join(DATA, name), "w", encoding="utf-8") as f:
        json.dump(metric, f)
    return 204, {}, b""


ROUTES = [("POST", r"/index\.php", record)]
