// Stand-in for Prism.DryIoc.Forms (DryIoc container behind Prism): type, singleton, instance and named registrations;
// constructor injection through the public constructor with the most resolvable parameters; unregistered concrete
// classes (view-models) are built as they are.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    public class DryIocContainerExtension : IContainerExtension
    {
        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();

        public void RegisterInstance(Type type, object instance) => _registrations[(type, "")] = new Registration { Instance = instance };

        public void RegisterSingleton(Type from, Type to) => _registrations[(from, "")] = new Registration { To = to, Singleton = true };

        public void Register(Type from, Type to) => Register(from, to, null);

        public void Register(Type from, Type to, string name) => _registrations[(from, name ?? "")] = new Registration { To = to };

        public bool IsRegistered(Type type) => IsRegistered(type, null);

        public bool IsRegistered(Type type, string name) => _registrations.ContainsKey((type, name ?? ""));

        public object Resolve(Type type) => Resolve(type, null, null);

        public object Resolve(Type type, string name) => Resolve(type, name, null);

        public object ResolveViewModelForView(object view, Type viewModelType)
        {
            var overrides = new Dictionary<Type, object>();
            if (view is Page page)
            {
                var navigationService = (INavigationService)Resolve(typeof(INavigationService));
                if (navigationService is PageNavigationService pageNavigationService)
                    pageNavigationService.Page = page;
                overrides[typeof(INavigationService)] = navigationService;
            }
            return Resolve(viewModelType, null, overrides);
        }

        private object Resolve(Type type, string name, Dictionary<Type, object> overrides)
        {
            if (name == null && overrides != null && overrides.TryGetValue(type, out var given))
                return given;
            if (_registrations.TryGetValue((type, name ?? ""), out var registration))
            {
                if (registration.Instance != null)
                    return registration.Instance;
                var created = Construct(registration.To, overrides);
                if (registration.Singleton)
                    registration.Instance = created;
                return created;
            }
            if (name == null && IsConcrete(type))
                return Construct(type, overrides);
            // Failures throw InvalidOperationException here, where DryIoc throws its own
            // ContainerException.
            throw new InvalidOperationException($"Unable to resolve {type.FullName}{(name == null ? "" : $" named '{name}'")}: not registered.");
        }

        private bool CanResolve(Type type, Dictionary<Type, object> overrides)
        {
            return (overrides != null && overrides.ContainsKey(type)) || IsRegistered(type) || IsConcrete(type);
        }

        private static bool IsConcrete(Type type) => type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);

        private object Construct(Type type, Dictionary<Type, object> overrides)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.HasDefaultValue || CanResolve(p.ParameterType, overrides)));
            if (constructor == null)
                throw new InvalidOperationException($"Unable to resolve {type.FullName}: no public constructor has resolvable parameters.");
            var arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType, overrides) ? Resolve(p.ParameterType, null, overrides) : p.DefaultValue)
                .ToArray();
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        private class Registration
        {
            public Type To;
            public bool Singleton;
            public object Instance;
        }
    }
}
