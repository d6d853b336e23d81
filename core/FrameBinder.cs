using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace EnCore
{
    /// <summary>
    /// Creates and keeps the binders of each view: every registered binder whose view and frame
    /// types fit the pair, and whose CanBind holds, is bound.
    /// </summary>
    public static class FrameBinder
    {
        private class Binding
        {
            public object Frame;
            public List<IBindingController> Binders = new List<IBindingController>();
        }

        private static readonly List<(Type Binder, Type View, Type Frame)> _binderTypes = new List<(Type, Type, Type)>();
        private static readonly ConditionalWeakTable<object, Binding> _bindings = new ConditionalWeakTable<object, Binding>();
        private static readonly ConditionalWeakTable<object, object> _viewsByFrame = new ConditionalWeakTable<object, object>();

        /// <summary>
        /// Registers a type derived from BindingController&lt;TView, TFrame&gt;; a type given twice
        /// is kept once.
        /// </summary>
        public static void Register(Type binderType)
        {
            var controller = FindController(binderType);
            if (controller == null)
                throw new ArgumentException($"{binderType} is not a BindingController", nameof(binderType));
            lock (_binderTypes)
            {
                if (_binderTypes.All(x => x.Binder != binderType))
                    _binderTypes.Add((binderType, controller.GenericTypeArguments[0], controller.GenericTypeArguments[1]));
            }
        }

        /// <summary>
        /// Registers every binder type that the assembly defines.
        /// </summary>
        public static void RegisterAll(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && FindController(t) != null))
                Register(type);
        }

        /// <summary>
        /// Binds the view to the frame, unbinding it first when it is bound. A null frame fits the
        /// binders of strings only.
        /// </summary>
        public static void Bind(object view, object frame)
        {
            Unbind(view);
            var binding = new Binding { Frame = frame };
            (Type Binder, Type View, Type Frame)[] binderTypes;
            lock (_binderTypes)
                binderTypes = _binderTypes.ToArray();
            foreach (var binderType in binderTypes)
            {
                if (!binderType.View.IsInstanceOfType(view))
                    continue;
                if (frame == null ? binderType.Frame != typeof(string) : !binderType.Frame.IsInstanceOfType(frame))
                    continue;
                var binder = (IBindingController)Activator.CreateInstance(binderType.Binder, nonPublic: true);
                if (binder.TryBind(view, frame))
                    binding.Binders.Add(binder);
            }
            _bindings.AddOrUpdate(view, binding);
            if (frame != null)
                _viewsByFrame.AddOrUpdate(frame, view);
        }

        /// <summary>
        /// Unbinds a view, or the view that an item is bound to.
        /// </summary>
        public static void Unbind(object viewOrFrame)
        {
            var view = FindView(viewOrFrame);
            if (view == null || !_bindings.TryGetValue(view, out var binding))
                return;
            _bindings.Remove(view);
            if (binding.Frame != null && _viewsByFrame.TryGetValue(binding.Frame, out var boundView) && boundView == view)
                _viewsByFrame.Remove(binding.Frame);
            binding.Binders.ForEach(binder => binder.Unbind());
        }

        /// <summary>
        /// True for a bound view, and for an item that is bound to a view.
        /// </summary>
        public static bool IsViewBinded(object viewOrFrame)
        {
            return FindView(viewOrFrame) != null;
        }

        public static object GetBindedFrame(object view)
        {
            return view != null && _bindings.TryGetValue(view, out var binding) ? binding.Frame : null;
        }

        /// <summary>
        /// The BindingController&lt;TView, TFrame&gt; that the type derives from; null when none.
        /// </summary>
        private static Type FindController(Type type)
        {
            while (type != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(BindingController<,>)))
                type = type.BaseType;
            return type;
        }

        private static object FindView(object viewOrFrame)
        {
            if (viewOrFrame == null)
                return null;
            if (_bindings.TryGetValue(viewOrFrame, out _))
                return viewOrFrame;
            return _viewsByFrame.TryGetValue(viewOrFrame, out var view) && _bindings.TryGetValue(view, out _) ? view : null;
        }
    }
}
