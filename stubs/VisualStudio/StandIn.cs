// Stand-in for Visual Studio, the host of the packages and the wizard, which cannot run here.
// It answers the DTE object model (DTE2, Solution, Projects, Project, Properties, ProjectItems,
// VSProject/References, CommandBars) and IVsSolution/IVsAggregatableProject, built from real
// files on disk. Each interface is a Castle proxy whose calls go to the member of the same name
// on a plain model class below; a member the code calls and no model holds throws.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Castle.DynamicProxy;

namespace VisualStudioStandIn
{
    public static class StandIn
    {
        private static readonly ProxyGenerator generator = new ProxyGenerator();

        /// <summary>
        /// An object of interface T (and of the other interfaces given) answered by model.
        /// </summary>
        public static T Create<T>(object model, params Type[] otherInterfaces)
        {
            return (T)generator.CreateInterfaceProxyWithoutTarget(typeof(T), otherInterfaces, new Forwarder(model));
        }

        /// <summary>
        /// The model behind a stand-in object.
        /// </summary>
        public static T ModelOf<T>(object standIn) where T : class
        {
            return ((Forwarder)((IProxyTargetAccessor)standIn).GetInterceptors()[0]).Model as T;
        }

        private class Forwarder : IInterceptor
        {
            public readonly object Model;

            public Forwarder(object model)
            {
                Model = model;
            }

            public void Intercept(IInvocation invocation)
            {
                string name = invocation.Method.Name;
                MethodInfo method = Model.GetType().GetMethods()
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == invocation.Arguments.Length);
                if (method == null)
                    throw new NotImplementedException("The Visual Studio stand-in has no " + Model.GetType().Name + "." + name);
                object[] arguments = (object[])invocation.Arguments.Clone();
                try
                {
                    invocation.ReturnValue = method.Invoke(Model, arguments);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].ParameterType.IsByRef)
                        invocation.SetArgumentValue(i, arguments[i]);
            }
        }
    }

    /// <summary>
    /// A 1-based collection, as Visual Studio's are.
    /// </summary>
    public class Collection<T> : IEnumerable
    {
        public readonly System.Collections.Generic.List<T> Items = new System.Collections.Generic.List<T>();

        public int Count { get { return Items.Count; } }

        public T Item(object index)
        {
            if (index is int)
            {
                int i = (int)index;
                if (i < 1 || i > Items.Count)
                    throw new ArgumentException("The parameter is incorrect.", "index");
                return Items[i - 1];
            }
            return Items.First(x => NameOf(x) == (string)index);
        }

        protected virtual string NameOf(T item)
        {
            return item.ToString();
        }

        public IEnumerator GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }
    }
}
