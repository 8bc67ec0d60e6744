// Small working replacement of Blend's behaviors (System.Windows.Interactivity): a behavior added to
// Interaction.Behaviors is attached to the element.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        internal abstract void Attach(DependencyObject associatedObject);

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }
    }

    public class BehaviorCollection : Collection<Behavior>
    {
        private readonly DependencyObject _owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Behaviors are attached to the owner as soon as they are inserted. Removing one never
        /// detaches it or calls OnDetaching, unlike Blend's collection, which detaches a behavior
        /// when it is removed.
        /// </summary>
        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }

    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = new DependencyProperty(typeof(BehaviorCollection));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) == null)
                obj.SetValue(BehaviorsProperty, new BehaviorCollection(obj));
            return (BehaviorCollection)obj.GetValue(BehaviorsProperty);
        }
    }
}
