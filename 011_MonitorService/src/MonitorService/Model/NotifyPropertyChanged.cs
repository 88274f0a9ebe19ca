/*
 * Gives observable model objects a PropertyChanged event, raised either by name or by a lambda
 * naming the property, so renaming the property also renames the raised name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MonitorService.Model
{
    /// <summary>
    /// Base of observable objects: RaisePropertyChanged(() => Property) raises PropertyChanged
    /// with the property's name.
    /// </summary>
    [Serializable]
    public abstract class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// The event's backing field is left out of binary serialization, so subscribers do not
        /// travel with the object and the event is null after deserializing.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            // A lambda such as () => Count has a member-access body; any other body, such as a
            // method call, throws.
            var member = property.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property.", nameof(property));
            RaisePropertyChanged(member.Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler unsubscribing between the check and the call
            // cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
