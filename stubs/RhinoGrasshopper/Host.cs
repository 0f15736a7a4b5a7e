// Stand-in for the Grasshopper host's own part (not an API a plug-in calls): it loads a plug-in's
// components, gives one component its inputs, runs one SolveInstance and keeps the outputs.
// Written for this repository's example and tests; not Grasshopper's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace Grasshopper.Host
{
    public class HostSolve : IGH_DataAccess
    {
        readonly GH_Component component;
        readonly Dictionary<int, List<object>> inputs = new Dictionary<int, List<object>>();
        readonly Dictionary<int, List<object>> outputs = new Dictionary<int, List<object>>();

        public HostSolve(GH_Component component)
        {
            this.component = component;
        }

        /// <summary>Every public component class of a plug-in assembly, created as the host creates them.</summary>
        public static List<GH_Component> LoadComponents(Assembly plugin)
        {
            return plugin.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && t.IsPublic && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .ToList();
        }

        /// <summary>Puts one value (null allowed) into input <paramref name="index"/>.</summary>
        public HostSolve SetInput(int index, object value)
        {
            inputs[index] = new List<object> { value };
            return this;
        }

        /// <summary>
        /// Clears messages and outputs, then runs SolveInstance once. As in Grasshopper, a required
        /// input with no data stops the run with a warning; returns whether SolveInstance ran.
        /// </summary>
        public bool Run()
        {
            component.ClearRuntimeMessages();
            outputs.Clear();
            var missing = component.Params.Input
                .Where((param, i) => !param.Optional && (!inputs.TryGetValue(i, out var data) || data.Count == 0))
                .ToList();
            foreach (var param in missing)
                component.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + param.NickName + " failed to collect data");
            if (missing.Any())
                return false;
            component.SolveInstance(this);
            return true;
        }

        public object Output(int index) => OutputList(index).FirstOrDefault();

        public IList<object> OutputList(int index) => outputs.TryGetValue(index, out var data) ? data : new List<object>();

        public bool GetData<T>(int index, ref T destination)
        {
            if (!inputs.TryGetValue(index, out var data) || data.Count == 0 || data[0] == null)
                return false;
            if (!TryConvert(data[0], out T value))
                return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (!inputs.TryGetValue(index, out var data) || data.Count == 0)
                return false;
            foreach (var item in data)
                if (item != null && TryConvert(item, out T value))
                    list.Add(value);
            return true;
        }

        public bool SetData(int paramIndex, object data)
        {
            outputs[paramIndex] = new List<object> { data };
            return true;
        }

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            if (data == null)
                return false;
            outputs[paramIndex] = data.Cast<object>().ToList();
            return true;
        }

        /// <summary>The value itself, the value a goo wraps, or a plain number/text conversion.</summary>
        bool TryConvert<T>(object item, out T value)
        {
            var wrapped = item is Grasshopper.Kernel.Types.IGH_Goo ? item.GetType().GetProperty("Value")?.GetValue(item) : null;
            if (item is T direct || wrapped is T)
            {
                value = item is T ? (T)item : (T)wrapped;
                return true;
            }
            if (item is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try
                {
                    value = (T)Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
            }
            component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + item.GetType().Name + " to " + typeof(T).Name);
            value = default(T);
            return false;
        }
    }
}
