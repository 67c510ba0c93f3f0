/*
 * Wraps an Action so that Invoke runs it at most triggerCount times; a count of zero or less never
 * runs it. Each struct copy keeps its own count.
 */
namespace GALRIDOR
{
    using System;

    public struct LimitingAction
    {
        private int _remaining;

        private Action _action;

        public LimitingAction(Action action, int triggerCount = 1)
        {
            this._remaining = triggerCount;
            this._action = action;
        }

        public void Invoke()
        {
            if (this._remaining > 0)
            {
                this._remaining--;
                this._action();
            }
        }
    }
}
