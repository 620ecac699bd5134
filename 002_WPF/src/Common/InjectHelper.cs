using System;
using System.Collections.Generic;
using System.Reflection;

namespace WPF.Common
{
    /// <summary>
    /// Sets [Injectable] properties of a view model whose type matches or is a base of the injected
    /// type, and calls PostInjection only once per object.
    /// </summary>
    public class InjectHelper
    {
        private HashSet<object> hashSetRegisteredDataContext = new HashSet<object>();

        public void InjectProperty<T>(object o, T instance)
        {
            // Non-public properties are included, so private injectable properties are set too.
            foreach (var item in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Find property in current viewmodel that has the same type as instance
                if (typeof(T).Equals(item.PropertyType) || typeof(T).InheritsFrom(item.PropertyType))
                {
                    // Check the property has Injectable attribute
                    foreach (var propattr in item.GetCustomAttributes(false))
                    {
                        // Exact type comparison, so attributes that derive from
                        // InjectableAttribute are not recognised.
                        if (propattr.GetType() == typeof(InjectableAttribute))
                        {
                            item.SetValue(o, instance);
                        }
                    }
                }
            }

            //this is here because property injection works this way - set the injectable property to "OuterDataContext" 
            //to be able to access the properties of the underlying, in this case, this view model
            //i.e. OuterDataContext.UnderlyingViewModelProperty
            if (o is IInjectEvents && !hashSetRegisteredDataContext.Contains(o))
            {
                hashSetRegisteredDataContext.Add(o);
                (o as IInjectEvents).PostInjection();
            }
        }
    }
}
