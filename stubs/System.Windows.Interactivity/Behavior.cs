// Stand-in for System.Windows.Interactivity (Behavior, Behavior<T>, Interaction): plain stand-in.
// Behaviors listed in XAML under <i:Interaction.Behaviors> are attached to the element that holds them.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

[assembly: XmlnsPrefix("http://schemas.microsoft.com/expression/2010/interactivity", "i")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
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
    }
}
