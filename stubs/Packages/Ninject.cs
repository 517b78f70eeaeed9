// Stand-in for the Ninject package (namespaces Ninject, Ninject.Modules, Ninject.Syntax, Ninject.Parameters,
// Ninject.Activation): a small working container with the members 004 and 005 call. Modules bind services
// To a type, ToConstant or ToMethod, optionally InSingletonScope and WithPropertyValue; Get builds instances by
// constructor injection (the public constructor with the most parameters it can satisfy), self-binds concrete
// classes that have no binding, and passes ConstructorArgument values by parameter name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject
{
    /// <summary>Thrown when a service cannot be activated.</summary>
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    /// <summary>The kernel: binds services and resolves them.</summary>
    public interface IKernel : IResolutionRoot
    {
        IBindingToSyntax<T> Bind<T>();

        IBindingToSyntax<object> Bind(Type service);
    }

    /// <summary>The standard kernel, loading the given modules.</summary>
    public class StandardKernel : IKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();
        private readonly HashSet<Type> _activating = new HashSet<Type>();
        private readonly object _lock = new object();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return new BindingBuilder<T>(AddBinding(typeof(T)));
        }

        public IBindingToSyntax<object> Bind(Type service)
        {
            return new BindingBuilder<object>(AddBinding(service));
        }

        private Binding AddBinding(Type service)
        {
            lock (_lock)
            {
                var binding = new Binding { Implementation = service };
                // Binding a service again replaces its earlier binding in this stub. Ninject keeps
                // every binding, so a service bound twice makes Get throw because more than one
                // binding matches.
                _bindings[service] = binding;
                return binding;
            }
        }

        public object Resolve(Type service, IParameter[] parameters)
        {
            lock (_lock)
            {
                Binding binding;
                if (!_bindings.TryGetValue(service, out binding))
                {
                    if (!IsSelfBindable(service))
                    {
                        throw new ActivationException($"Error activating {service.Name}: no matching bindings are available, and the type is not self-bindable.");
                    }
                    binding = AddBinding(service);
                }

                if (binding.Singleton && binding.Instance != null)
                {
                    return binding.Instance;
                }

                var instance = binding.Method != null
                    ? binding.Method(new Context())
                    : Activate(binding, parameters);
                if (binding.Singleton)
                {
                    binding.Instance = instance;
                }
                return instance;
            }
        }

        private object Activate(Binding binding, IParameter[] parameters)
        {
            var type = binding.Implementation;
            if (!_activating.Add(type))
            {
                throw new ActivationException($"Error activating {type.Name}: a cyclical dependency was detected.");
            }
            try
            {
                var constructor = type.GetConstructors()
                    .Where(c => c.GetParameters().All(p => CanSatisfy(p, parameters)))
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                {
                    throw new ActivationException($"Error activating {type.Name}: no constructor was available to create an instance.");
                }

                var arguments = constructor.GetParameters().Select(p => ResolveParameter(p, parameters)).ToArray();
                var instance = constructor.Invoke(arguments);
                // Only the values given with WithPropertyValue are set on the new instance in this
                // stub. A PropertyValue passed to Get is ignored, while Ninject sets that property
                // from it too.
                foreach (var property in binding.Properties)
                {
                    type.GetProperty(property.Name).SetValue(instance, property.Value);
                }
                return instance;
            }
            finally
            {
                _activating.Remove(type);
            }
        }

        private bool CanSatisfy(ParameterInfo parameter, IParameter[] parameters)
        {
            return FindArgument(parameter, parameters) != null || _bindings.ContainsKey(parameter.ParameterType)
                || IsSelfBindable(parameter.ParameterType) || parameter.HasDefaultValue;
        }

        private object ResolveParameter(ParameterInfo parameter, IParameter[] parameters)
        {
            var argument = FindArgument(parameter, parameters);
            if (argument != null)
            {
                return argument.Value;
            }
            if (!_bindings.ContainsKey(parameter.ParameterType) && !IsSelfBindable(parameter.ParameterType))
            {
                return parameter.DefaultValue;
            }
            return Resolve(parameter.ParameterType, new IParameter[0]);
        }

        private static ConstructorArgument FindArgument(ParameterInfo parameter, IParameter[] parameters)
        {
            return parameters.OfType<ConstructorArgument>().FirstOrDefault(a => a.Name == parameter.Name);
        }

        private static bool IsSelfBindable(Type type)
        {
            var info = type.GetTypeInfo();
            return info.IsClass && !info.IsAbstract && type != typeof(string) && !info.ContainsGenericParameters;
        }
    }

    /// <summary>Resolution helpers, as Ninject's own extension methods.</summary>
    public static class ResolutionExtensions
    {
        public static T Get<T>(this IResolutionRoot root, params IParameter[] parameters)
        {
            return (T)root.Resolve(typeof(T), parameters);
        }
    }

    /// <summary>What a service is bound to, its scope and the property values it gets.</summary>
    internal class Binding
    {
        public Type Implementation;
        public Func<IContext, object> Method;
        public bool Singleton;
        public object Instance;
        public List<PropertyValue> Properties = new List<PropertyValue>();
    }

    internal class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private readonly Binding _binding;

        public BindingBuilder(Binding binding)
        {
            _binding = binding;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T
        {
            return To(typeof(TImplementation));
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation)
        {
            _binding.Implementation = implementation;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToConstant(T value)
        {
            _binding.Method = context => value;
            return InSingletonScope();
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            _binding.Method = context => method(context);
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope()
        {
            _binding.Singleton = true;
            return this;
        }

        public IBindingWhenInNamedWithOrOnSyntax<T> WithPropertyValue(string name, object value)
        {
            _binding.Properties.Add(new PropertyValue(name, value));
            return this;
        }
    }

    /// <summary>
    /// The context that ToMethod callbacks get is empty in this stub. Ninject's IContext carries
    /// the Kernel and the Request, so a callback here cannot resolve other services through its
    /// context.
    /// </summary>
    internal class Context : IContext
    {
    }
}

namespace Ninject.Activation
{
    /// <summary>The context a ToMethod binding is called with.</summary>
    public interface IContext
    {
    }
}

namespace Ninject.Syntax
{
    /// <summary>Resolves services.</summary>
    public interface IResolutionRoot
    {
        object Resolve(Type service, IParameter[] parameters);
    }

    /// <summary>Says what a service is bound to.</summary>
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> To<TImplementation>() where TImplementation : T;

        IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation);

        IBindingWhenInNamedWithOrOnSyntax<T> ToConstant(T value);

        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    /// <summary>Says the scope of a binding and the property values its instances get.</summary>
    public interface IBindingWhenInNamedWithOrOnSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> InSingletonScope();

        IBindingWhenInNamedWithOrOnSyntax<T> WithPropertyValue(string name, object value);
    }
}

namespace Ninject.Modules
{
    /// <summary>A set of bindings loaded into a kernel.</summary>
    public interface INinjectModule
    {
        void OnLoad(IKernel kernel);
    }

    /// <summary>A module whose Load adds its bindings through Bind.</summary>
    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            return Kernel.Bind<T>();
        }

        public IBindingToSyntax<object> Bind(Type service)
        {
            return Kernel.Bind(service);
        }
    }
}

namespace Ninject.Parameters
{
    /// <summary>A value handed to the activation of a service.</summary>
    public interface IParameter
    {
    }

    /// <summary>A value for the constructor parameter of that name.</summary>
    public class ConstructorArgument : IParameter
    {
        public ConstructorArgument(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>A value for the property of that name.</summary>
    public class PropertyValue : IParameter
    {
        public PropertyValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
