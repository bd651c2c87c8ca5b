/*
 * Runs an action once on the next Navisworks Idle event. The constructor subscribes the handler,
 * and the handler unsubscribes itself before calling the action, so later Idle events do nothing.
 */
using System;
using Autodesk.Navisworks.Api;

namespace com.zenterio
{
    public class CallbackAfterNavisworksUiUpdate
    {
        private Action task;

        public CallbackAfterNavisworksUiUpdate(Action task)
        {
            // If subscribing throws, the exception is swallowed and the task never runs.
            try
            {
                this.task = task;
                Autodesk.Navisworks.Api.Application.Idle += execute;
            }
            catch (Exception)
            {
            }
        }

        private void execute(Object sender, EventArgs e)
        {
            Autodesk.Navisworks.Api.Application.Idle -= execute;
            task();
        }
    }
}
