using System;

namespace Client.Business
{
    /// <summary>
    /// Carries a text from a view model's next, restart or loaded event to its view.
    /// </summary>
    public class EventMessage : EventArgs
    {
        public string Message { get; }

        public EventMessage(string message)
        {
            Message = message;
        }
    }
}
