// Stand-in for Microsoft.Xaml.Behaviors.Wpf triggers (Interaction.Triggers, EventTrigger, InvokeCommandAction):
// plain stand-in. An EventTrigger listens to an event of the element that holds it and runs its actions; an
// InvokeCommandAction executes a command with its parameter, or with the event's arguments.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

#if INTERACTIVITY
namespace System.Windows.Interactivity
#else
namespace Microsoft.Xaml.Behaviors
#endif
{
    public abstract class TriggerAction : Animatable
    {
        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            WritePreamble();
            AssociatedObject = dependencyObject;
            WritePostscript();
        }

        internal void Detach()
        {
            WritePreamble();
            AssociatedObject = null;
            WritePostscript();
        }

        internal void CallInvoke(object parameter) => Invoke(parameter);

        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) =>
            {
                if (e.OldItems != null)
                {
                    foreach (TriggerAction action in e.OldItems)
                    {
                        action.Detach();
                    }
                }

                if (e.NewItems != null && AssociatedObject != null)
                {
                    foreach (TriggerAction action in e.NewItems)
                    {
                        action.Attach(AssociatedObject);
                    }
                }
            };
        }

        internal DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var action in this)
            {
                action.Attach(dependencyObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        internal TriggerBase()
        {
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            WritePreamble();
            AssociatedObject = dependencyObject;
            WritePostscript();
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }
    }

    /// <summary>
    /// Runs its actions when the named event of the element it is attached to is raised ("Loaded" by default).
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded"));

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached()
        {
            var eventInfo = AssociatedObject.GetType().GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance)
                ?? throw new ArgumentException("No event " + EventName + " on " + AssociatedObject.GetType().Name + ".");
            var handler = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            eventInfo.AddEventHandler(AssociatedObject, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        internal TriggerCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (sender, e) =>
            {
                if (e.NewItems != null && AssociatedObject != null)
                {
                    foreach (TriggerBase trigger in e.NewItems)
                    {
                        trigger.Attach(AssociatedObject);
                    }
                }
            };
        }

        internal DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            foreach (var trigger in this)
            {
                trigger.Attach(dependencyObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    /// <summary>
    /// Executes the command with CommandParameter, or with the event's arguments when PassEventArgsToCommand is set
    /// and no parameter is given, if the command can execute.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), null);

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), null);

        public static readonly DependencyProperty PassEventArgsToCommandProperty = DependencyProperty.Register(
            "PassEventArgsToCommand", typeof(bool), typeof(InvokeCommandAction), new PropertyMetadata(false));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool PassEventArgsToCommand
        {
            get => (bool)GetValue(PassEventArgsToCommandProperty);
            set => SetValue(PassEventArgsToCommandProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            var commandParameter = CommandParameter ?? (PassEventArgsToCommand ? parameter : null);
            if (Command?.CanExecute(commandParameter) == true)
            {
                Command.Execute(commandParameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
