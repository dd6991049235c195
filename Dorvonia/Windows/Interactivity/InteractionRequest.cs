using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Dorvonia.Windows.Interactivity
{
    /// <summary>
    /// A request that a view answers: a trigger listens to Raised and shows what the request asks
    /// for.
    /// </summary>
    public interface IInteractionRequest
    {
        event EventHandler<InteractionRequestedEventArgs> Raised;
    }

    public class InteractionRequestedEventArgs : EventArgs
    {
        public InteractionRequestedEventArgs(object context, Action callback)
        {
            Context = context;
            Callback = callback;
        }

        public object Context { get; }

        public Action Callback { get; }
    }

    /// <summary>
    /// The views answer at once, so after Raise the context holds the answer.
    /// </summary>
    public class InteractionRequest<T> : IInteractionRequest
    {
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        public void Raise(T context)
        {
            Raise(context, c => { });
        }

        public void Raise(T context, Action<T> callback)
        {
            Raised?.Invoke(this, new InteractionRequestedEventArgs(context, () => callback(context)));
        }
    }

    public class Confirmation
    {
        public string Title { get; set; }

        public bool Confirmed { get; set; }
    }

    /// <summary>
    /// Answers a request raised through an EventTrigger on the request's Raised event, then runs
    /// the request's callback; on any other event, such as a menu item's Click, it answers a
    /// request with no context.
    /// </summary>
    public abstract class InteractionRequestTriggerAction : TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            var e = parameter as InteractionRequestedEventArgs ?? new InteractionRequestedEventArgs(null, null);
            Invoke(e);
            e.Callback?.Invoke();
        }

        protected abstract void Invoke(InteractionRequestedEventArgs e);
    }
}
