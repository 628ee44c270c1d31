/*
 * Wraps one object built by reflection and reads, writes and calls its members by name. Every
 * constructor leads to the first one. It demands full reflection permission, resolves the type by
 * its assembly-qualified name, picks a constructor from the runtime types of the arguments and
 * stores the new instance. Each accessor reuses the stored type and binding flags, so members
 * outside those flags can't be reached.
 */
using System;
using System.Reflection;
using System.Security.Permissions;

namespace Dalrania.Reflection
{
    public class ObjectReflection
    {
        #region Private Properties
        /// <summary>
        /// Set once at construction and reused for the constructor lookup and every later member
        /// lookup.
        /// </summary>
        private BindingFlags _bindingFlags;
        private object _instance;
        private ReflectionPermission _permission;
        private Type _type;
        #endregion

        #region Constructors
        public ObjectReflection(BindingFlags bindingFlags, string assemblyQualifiedTypeName, params object[] parameters)
        {
            // Demand throws a SecurityException before any type is loaded if a caller lacks
            // unrestricted reflection rights.
            _permission = new ReflectionPermission(PermissionState.Unrestricted);
            _permission.Demand();

            _bindingFlags = bindingFlags;
            // Throws when the name can't be resolved, and the case must match exactly.
            _type = Type.GetType(assemblyQualifiedTypeName, true, false);
            Type[] constructorTypes = new Type[parameters.Length];
            
            // Arguments must be non-null, since their runtime types select the constructor; (5,
            // "x") looks for a constructor taking Int32 and String.
            for (int i = 0; i < parameters.Length; ++i)
                constructorTypes[i] = parameters[i].GetType();

            ConstructorInfo constructor = _type.GetConstructor(bindingFlags, null, constructorTypes, null);
            _instance = constructor.Invoke(parameters);
        }

        public ObjectReflection(Assembly assembly, BindingFlags bindingFlags, string typeName, params object[] parameters)
            : this(bindingFlags, assembly.GetType(typeName).AssemblyQualifiedName, parameters)
        { }

        public ObjectReflection(Assembly assembly, string typeName, params object[] parameters)
            : this(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, assembly.GetType(typeName).AssemblyQualifiedName, parameters)
        { }

        public ObjectReflection(string assemblyQualifiedTypeName, params object[] parameters)
            : this(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, assemblyQualifiedTypeName, parameters)
        { }
        #endregion

        #region Public Properties
        public object Instance
        {
            get { return _instance; }
        }
        #endregion

        #region Public Methods

        public object GetField(string fieldName)
        {
            return _type.GetField(fieldName, _bindingFlags).GetValue(_instance);
        }

        public object GetProperty(string propertyName)
        {
            return _type.GetProperty(propertyName, _bindingFlags).GetValue(_instance, null);
        }

        public object Invoke(string methodName, params object[] parameters)
        {
            Type[] parameterTypes = new Type[parameters.Length];
            
            for (int i = 0; i < parameters.Length; ++i)
                parameterTypes[i] = parameters[i].GetType();

            // The overload is chosen the same way as the constructor, by the runtime types of the
            // arguments.
            return _type.GetMethod(methodName, _bindingFlags, null, parameterTypes, null).Invoke(_instance, parameters);
        }

        public void SetField(string fieldName, object value)
        {
            _type.GetField(fieldName, _bindingFlags).SetValue(_instance, value);
        }

        public void SetProperty(string propertyName, object value)
        {
            _type.GetProperty(propertyName, _bindingFlags).SetValue(_instance, value, null);
        }
        #endregion
    }
}
