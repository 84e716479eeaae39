// Stand-in for Prism.Commands (Prism 7): plain stand-in, ICommand over delegates with CanExecuteChanged raised on
// the thread that made the command and when observed view model properties change.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        private readonly List<PropertyObserver> _observers = new List<PropertyObserver>();

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null)
            {
                return;
            }

            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
            {
                _synchronizationContext.Post(_ => handler(this, EventArgs.Empty), null);
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each call adds another observer, even for an expression already observed, so a repeated
        /// property raises CanExecuteChanged once per call; Prism's ObservesProperty throws
        /// ArgumentException when the same property is observed twice.
        /// </summary>
        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            _observers.Add(new PropertyObserver(propertyExpression.Body, RaiseCanExecuteChanged));
        }

        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);

        protected abstract bool CanExecuteCore(object parameter);

        protected abstract void ExecuteCore(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _executeMethod;

        private readonly Func<bool> _canExecuteMethod;

        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _executeMethod();

        public bool CanExecute() => _canExecuteMethod();

        /// <summary>
        /// Raises CanExecuteChanged whenever the property the expression names changes.
        /// </summary>
        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        protected override bool CanExecuteCore(object parameter) => CanExecute();

        protected override void ExecuteCore(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _executeMethod;

        private readonly Func<T, bool> _canExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, _ => true)
        {
        }

        /// <summary>
        /// There is no check on T here, so a plain value type such as int is accepted; Prism's
        /// DelegateCommand&lt;T&gt; constructor throws InvalidCastException unless T is a reference
        /// type or Nullable.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _executeMethod = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecuteMethod = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _executeMethod(parameter);

        public bool CanExecute(T parameter) => _canExecuteMethod(parameter);

        public DelegateCommand<T> ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        protected override bool CanExecuteCore(object parameter) => CanExecute(Cast(parameter));

        protected override void ExecuteCore(object parameter) => Execute(Cast(parameter));

        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }

    /// <summary>
    /// Follows a property chain such as () => A.B.C: it listens on the owner of each link, and re-attaches the rest
    /// of the chain when a link changes.
    /// </summary>
    internal class PropertyObserver
    {
        private readonly Action _onChanged;

        private readonly List<string> _names = new List<string>();

        private readonly List<Tuple<INotifyPropertyChanged, PropertyChangedEventHandler>> _subscriptions
            = new List<Tuple<INotifyPropertyChanged, PropertyChangedEventHandler>>();

        private readonly object _root;

        public PropertyObserver(Expression body, Action onChanged)
        {
            _onChanged = onChanged;
            var expression = body;
            while (expression is MemberExpression member)
            {
                _names.Insert(0, member.Member.Name);
                expression = member.Expression;
            }

            if (expression is ConstantExpression constant)
            {
                _root = constant.Value;
            }
            else
            {
                throw new NotSupportedException("Only property chains from a constant or this are observed.");
            }

            // A closure over this makes the first link a field of the compiler's display class: start from its value.
            if (_root != null && _root.GetType().IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
            {
                _root = GetValue(_root, _names[0]);
                _names.RemoveAt(0);
            }

            Subscribe(0, _root);
        }

        private void Subscribe(int index, object owner)
        {
            for (var i = _subscriptions.Count - 1; i >= index; i--)
            {
                _subscriptions[i].Item1.PropertyChanged -= _subscriptions[i].Item2;
                _subscriptions.RemoveAt(i);
            }

            for (var i = index; i < _names.Count && owner is INotifyPropertyChanged notifier; i++)
            {
                var name = _names[i];
                var next = i + 1;
                PropertyChangedEventHandler handler = (sender, args) =>
                {
                    if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == name)
                    {
                        if (next < _names.Count)
                        {
                            Subscribe(next, GetValue(sender, name));
                        }

                        _onChanged();
                    }
                };
                notifier.PropertyChanged += handler;
                _subscriptions.Add(Tuple.Create(notifier, handler));
                owner = GetValue(owner, name);
            }
        }

        private static object GetValue(object owner, string name)
        {
            if (owner == null)
            {
                return null;
            }

            var type = owner.GetType();
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            var property = type.GetProperty(name, flags);
            if (property != null)
            {
                return property.GetValue(owner);
            }

            return type.GetField(name, flags)?.GetValue(owner);
        }
    }
}
