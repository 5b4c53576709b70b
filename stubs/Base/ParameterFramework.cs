// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.Base.ParameterFramework
{
    /// <summary>How much of an object to read; the stand-in always delivers full data.</summary>
    public enum ParameterFragment { Empty, Basic, DeviceInformation, Parameters, Children, All }

    /// <summary>A parameter of a machine object.</summary>
    public interface IParameter
    {
        string Name { get; }

        /// <summary>double (in its unit), int, bool, string, MachineObjectReference or Vector.</summary>
        object Value { get; set; }

        /// <summary>The value with its unit, for a double parameter.</summary>
        Quantity QuantityValue { get; }

        /// <summary>Null when unitless.</summary>
        Unit Unit { get; }
    }

    /// <summary>A typed view on a parameter; setting writes into the owning object data.</summary>
    public class Parameter<T> : IParameter
    {
        private readonly IParameter store;

        internal Parameter(IParameter store)
        {
            this.store = store;
        }

        public string Name => store.Name;

        /// <summary>The value; throws PalException when the stored value is not a T.</summary>
        public T Value
        {
            get => store.Value is T typed ? typed : store.Value == null ? default(T)
                : throw new PalException("Parameter '" + Name + "' is not of type " + typeof(T).Name + ".");
            set => store.Value = value;
        }

        object IParameter.Value
        {
            get => store.Value;
            set => store.Value = value;
        }

        public Quantity QuantityValue => store.QuantityValue;

        public Unit Unit => store.Unit;
    }

    /// <summary>Describes an editable value: display name, unit and limits.</summary>
    public interface IParameterDescription
    {
        string Name { get; }

        string DisplayName { get; }

        Unit Unit { get; }

        object IncrementValue { get; }

        object DefaultValue { get; }

        object MinValue { get; }

        object MaxValue { get; }
    }

    /// <summary>Builds parameter descriptions.</summary>
    public class ParameterFactory<T>
    {
        public string DisplayName { get; set; }

        public Unit Unit { get; set; }

        public T IncrementValue { get; set; }

        public T DefaultValue { get; set; }

        public T MinValue { get; set; }

        public T MaxValue { get; set; }

        /// <summary>A description with the current settings.</summary>
        public IParameterDescription Create(string name) => new Description
        {
            Name = name, DisplayName = DisplayName, Unit = Unit,
            IncrementValue = IncrementValue, DefaultValue = DefaultValue, MinValue = MinValue, MaxValue = MaxValue,
        };

        private sealed class Description : IParameterDescription
        {
            public string Name { get; set; }

            public string DisplayName { get; set; }

            public Unit Unit { get; set; }

            public object IncrementValue { get; set; }

            public object DefaultValue { get; set; }

            public object MinValue { get; set; }

            public object MaxValue { get; set; }
        }
    }
}
