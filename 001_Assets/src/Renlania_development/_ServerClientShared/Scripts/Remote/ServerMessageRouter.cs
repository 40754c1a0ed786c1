/*
 * Dispatches message dictionaries to handlers by their name entry. The constructor reflects over
 * the routable object's instance methods and maps each name given by an attribute of type T to its
 * method; registerMethod adds delegate handlers at run time. routeMessage calls the matching
 * delegate directly, or a reflected method through MethodInfo.Invoke, falls back to a route named
 * default, and otherwise drops the message, logging only when warnings are enabled.
 */
using Common;
using Core;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Server
{
    //Аттрибут с именем команды, которую обрабатывает метод
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ServerMessageHandler : Attribute
    {
        /// <summary>
        /// A method may carry several of these attributes, and each adds its own route.
        /// </summary>
        public ServerMessageHandler(string messageName)
        {
            this.messageName = messageName;
        }

        public string messageName { get; private set; }
    }

    //Роутер, который по имени команды, пришедшему по сети, вызывает нужный обработчик
    public class ServerMessageRouter<T> where T : ServerMessageHandler
    {
        const string LogTag = "ServerMessageRouter";

        /// <summary>
        /// Target object on which reflected handler methods are invoked.
        /// </summary>
        private object _routableObject;
        private ILog _log;
        private string _logTag;
        private bool _showWarnings;
        private Dictionary<string, MethodInfo> _routeTable = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Delegate handlers, checked before reflection; their keys are also added to _routeTable
        /// so lookups find them.
        /// </summary>
        private Dictionary<string, Action<Dictionary<string, object>>> _handlers = new Dictionary<string, Action<Dictionary<string, object>>>();

        public ServerMessageRouter(ILog log, object routableObject, string logTag = "", bool showWarnings = false)
        {
            _log = log;
            _logTag = logTag;
            _routableObject = routableObject;
            _showWarnings = showWarnings;

            register(routableObject);
        }

        public IEnumerable<string> registeredRouts
        {
            get { return _routeTable.Keys; }
        }

        /// <summary>
        /// Sets the route table to null, and every other member reads it, so call this last.
        /// </summary>
        public void shutdown()
        {
            _log.Log(LogTag, _logTag + " Shutdown.");
            _routeTable = null;
        }

        private void register(object extension)
        {
            // Public and non-public instance methods are scanned, and attributes are searched with
            // inheritance.
            var methods = extension.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            foreach (var methodInfo in methods)
            {
                var attributes = methodInfo.GetCustomAttributes(typeof(T), true);
                if (attributes.Length == 0)
                {
                    continue;
                }
                foreach (var attribute in attributes)
                {
                    var handlerAttribute = attribute as ServerMessageHandler;
                    // An attribute built with a null name falls back to the method's own name.
                    var routKey = handlerAttribute.messageName ?? methodInfo.Name;
                    // A duplicate key logs an error and ends the whole scan, so methods later in
                    // reflection order are not registered.
                    if (_routeTable.ContainsKey(routKey))
                    {
                        _log.LogError(LogTag, _logTag + " " + string.Format("Can't add method '{0}' for message name '{1}'! Route table already have the method with the same name!", 
                            methodInfo.Name, routKey));
                        return;
                    }

                    _routeTable.Add(routKey, methodInfo);
                }
            }
        }

        public void registerMethod(string methodName, Action<Dictionary<string, object>> handler)
        {
            // Dictionary.Add throws ArgumentException when the name is already routed. The stored
            // MethodInfo only marks the route as present, because the delegate is what gets
            // called.
            _routeTable.Add(methodName, handler.Method);
            _handlers[methodName] = handler;
        }

        public void unregisterMethod(string methodName)
        {
            // Removing a name that is not registered does nothing.
            _routeTable.Remove(methodName);
            _handlers.Remove(methodName);
        }

        public void routeMessage(Dictionary<string,object> message)
        {
            // A message without a name is logged and dropped.
            if (!message.ContainsKey("name"))
            {
                _log.LogError(LogTag, _logTag + " Message doesn't have a name!");
                return;
            }

            string messageName = (string) message["name"];
            routeMessage(messageName, message);
        }

        public void routeMessage(string messageName, Dictionary<string,object> message)
        {
            // An unknown name is handled by the default route if one exists, and that handler
            // receives the original message. For example, "foo" with a registered default route
            // goes to the default handler, and without one the message is dropped.
            if (!_routeTable.ContainsKey(messageName))
            {
                string requestedName = messageName;
                messageName = "default";
                if (!_routeTable.ContainsKey(messageName))
                {
                    if (_showWarnings)
                    {
                        _log.LogError(LogTag, _logTag + " " + string.Format("Can't find the handler for the message '{0}'!", requestedName));
                    }
                    return;
                }
            }

            Action<Dictionary<string, object>> handler;
            if (_handlers.TryGetValue(messageName, out handler))
            {
                handler(message);
                return;
            }

            var targetMethod = _routeTable[messageName];
            // The method must take exactly one dictionary parameter; exceptions it throws arrive
            // wrapped in TargetInvocationException.
            targetMethod.Invoke(_routableObject, new object[] {message});
        }
    }
}
