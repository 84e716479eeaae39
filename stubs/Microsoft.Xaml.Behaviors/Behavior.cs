// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Behavior, Behavior<T>, Interaction, TypeConstraint): plain stand-in.
// Built a second time, with INTERACTIVITY defined, as the stand-in for System.Windows.Interactivity (same API).
// Behaviors listed in XAML under <i:Interaction.Behaviors> are attached to the element that holds them (triggers
// under <i:Interaction.Triggers>: see Triggers.cs).
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

#if INTERACTIVITY
[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
#else
[assembly: XmlnsPrefix("http://schemas.microsoft.com/xaml/behaviors", "i")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
#endif
{
    public abstract class Behavior : Animatable
    {
        private readonly Type _associatedType;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("A behavior can be attached to one element only.");
            }

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(GetType().Name + " attaches to " + _associatedType.Name + " only, not to " + dependencyObject.GetType().Name + ".");
            }

            WritePreamble();
            AssociatedObject = dependencyObject;
            WritePostscript();
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            WritePreamble();
            AssociatedObject = null;
            WritePostscript();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        internal BehaviorCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                return;
            }

            AssociatedObject = dependencyObject;
            foreach (var behavior in this)
            {
                behavior.Attach(dependencyObject);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Behavior behavior in e.OldItems)
                {
                    behavior.Detach();
                }
            }

            if (e.NewItems != null && AssociatedObject != null)
            {
                foreach (Behavior behavior in e.NewItems)
                {
                    behavior.Attach(AssociatedObject);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    public static class Interaction
    {
        private static readonly DependencyProperty ShadowBehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The element's behaviors; a behavior added to the collection is attached to the element.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(ShadowBehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(ShadowBehaviorsProperty, behaviors);
                behaviors.Attach(obj);
            }

            return behaviors;
        }

        private static readonly DependencyProperty ShadowTriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The element's triggers; a trigger added to the collection listens on the element.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(ShadowTriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(ShadowTriggersProperty, triggers);
                triggers.Attach(obj);
            }

            return triggers;
        }
    }

    /// <summary>
    /// Names the type of element a behavior can be attached to (read by designers).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TypeConstraintAttribute : Attribute
    {
        public TypeConstraintAttribute(Type constraint)
        {
            Constraint = constraint;
        }

        public Type Constraint { get; }
    }
}
