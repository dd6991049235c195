// Stand-in for the Blend SDK's System.Windows.Interactivity, which no package registry serves: the
// attached triggers, the event trigger and the trigger actions that Dorvonia and the program's XAML
// use, and nothing more.
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction));

        /// <summary>
        /// Creates the element's collection on first use; XAML adds the triggers to it, and each
        /// added trigger is attached to the element.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection { AssociatedObject = obj };
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public class TriggerCollection : FreezableCollection<TriggerBase>
    {
        public TriggerCollection()
        {
            ((Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null && AssociatedObject != null)
                    foreach (TriggerBase trigger in e.NewItems)
                        trigger.Attach(AssociatedObject);
            };
        }

        internal DependencyObject AssociatedObject { get; set; }

        protected override Freezable CreateInstanceCore() => new TriggerCollection();
    }

    public class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        internal DependencyObject AssociatedObject { get; set; }

        protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable
    {
        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(TriggerActionCollection), typeof(TriggerBase));

        protected TriggerBase()
        {
            SetValue(ActionsProperty, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        public virtual void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            Actions.AssociatedObject = dependencyObject;
        }

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke(Actions.AssociatedObject, parameter);
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Runs its actions when the event named EventName is raised by SourceObject, or by the
    /// element it is attached to while SourceObject is not set.
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty SourceObjectProperty =
            DependencyProperty.Register("SourceObject", typeof(object), typeof(EventTrigger),
                new PropertyMetadata(null, (d, e) => ((EventTrigger)d).Hook(e.OldValue, e.NewValue)));

        private Delegate _handler;

        /// <summary>
        /// In this stub EventName is a plain property with no default, so a trigger without one
        /// hooks no event. In the Blend SDK, EventName is a dependency property that defaults to
        /// Loaded.
        /// </summary>
        public string EventName { get; set; }

        public object SourceObject
        {
            get { return GetValue(SourceObjectProperty); }
            set { SetValue(SourceObjectProperty, value); }
        }

        public override void Attach(DependencyObject dependencyObject)
        {
            base.Attach(dependencyObject);
            if (SourceObject == null)
                Hook(null, dependencyObject);
        }

        private void Hook(object oldSource, object newSource)
        {
            if (oldSource != null && _handler != null)
                oldSource.GetType().GetEvent(EventName)?.RemoveEventHandler(oldSource, _handler);
            _handler = null;
            EventInfo eventInfo = newSource?.GetType().GetEvent(EventName);
            if (eventInfo != null)
            {
                _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this,
                    typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance));
                eventInfo.AddEventHandler(newSource, _handler);
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    public abstract class TriggerAction : Animatable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Every action is invoked here. The Blend SDK's TriggerAction also has an IsEnabled
        /// property and skips invoking an action that is disabled.
        /// </summary>
        internal void CallInvoke(DependencyObject associatedObject, object parameter)
        {
            AssociatedObject = associatedObject;
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
