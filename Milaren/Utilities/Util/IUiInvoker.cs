/*
 * Declares one method that takes an action; implementations decide how it runs.
 */
using System;

namespace Milaren.Utilities.Util
{
    public interface IUiInvoker
    {
        void Invoke(Action action);
    }
}
