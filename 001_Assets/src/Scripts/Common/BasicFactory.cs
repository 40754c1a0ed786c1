/*
 * Creates objects by registered name. Types are registered by hand, through collection-initializer
 * Add calls, or by scanning an assembly for classes that carry a BasicFactoryProduct attribute.
 * create instantiates the type with its parameterless constructor and hands the result to the
 * optional initialization callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using System.Reflection;

namespace Common
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class BasicFactoryProduct:Attribute
    {
        public string productName;

        public BasicFactoryProduct(string productName)
        {
            this.productName = productName;
        }
    }


    public class BasicFactory<BaseClass>:IEnumerable where BaseClass:class
    {
        protected Dictionary<string, Type> _registeredTypes = new Dictionary<string, Type>();
        protected Action<BaseClass> _initializationCallback;
        public BasicFactory()
        {    
        }
        public BasicFactory(Action<BaseClass> nodeInitialization)
        {
            _initializationCallback = nodeInitialization;
        }

        public void registerType(string typeName, Type type)
        {
            // The first registration of a name wins; later registrations for the same name are
            // silently ignored.
            if (_registeredTypes.ContainsKey(typeName))
            {
                return;
            }
			
            _registeredTypes.Add(typeName, type);
        }

        public void registerTypesByAttribute<T>(Type t) where T : BasicFactoryProduct
        {
            Assembly ass = t.Assembly;
            var attributeType = typeof(T);

            foreach (Type type in ass.GetTypes())
            {
                var attributes = type.GetCustomAttributes(attributeType, false);

                if (attributes.Length == 0)
                    continue;

                // Only the first matching attribute is used, and its productName becomes the
                // registered key.
                T attr = attributes[0] as T;
                registerType(attr.productName, type);
            }
        }

        public virtual BaseClass create(string typeName)
        {
            if (!_registeredTypes.ContainsKey(typeName))
            {
                return null;
            }

            Type nodeType = _registeredTypes[typeName];
            // Activator needs a public parameterless constructor; a registered type that is not a
            // BaseClass yields null here, and the callback still receives that null.
            BaseClass node = System.Activator.CreateInstance(nodeType) as BaseClass;
            if (_initializationCallback != null)
            {
                _initializationCallback(node);
            }
            return node;
        }

        /// <summary>
        /// Together with IEnumerable, this enables collection-initializer syntax; the enumerator
        /// yields KeyValuePair&lt;string, Type&gt; entries.
        /// </summary>
        public void Add(string key, Type type)
        {
            registerType(key, type);
        }

        public IEnumerator GetEnumerator()
        {
            return _registeredTypes.GetEnumerator();
        }
    }   
 

}
