// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.Base.Units;
using Telbezo.Palplus.PalPlusApi;
using Telbezo.Palplus.PalPlusObjects.MachineObjects;

namespace Telbezo.Palplus.Simulation
{
    /// <summary>The kinds of parameter values (the Type attribute in the machine file).</summary>
    internal enum ParameterKind { Double, Int, Bool, String, Ref, Vector }

    /// <summary>A parameter value; setting converts the value to the parameter's kind or throws PalException.</summary>
    internal sealed class ParameterValue : IParameter
    {
        private object value;

        internal ParameterValue(string name, ParameterKind kind, Unit unit, object value)
        {
            Name = name;
            Kind = kind;
            Unit = unit;
            this.value = value;
        }

        public string Name { get; }

        public Unit Unit { get; }

        internal ParameterKind Kind { get; }

        public object Value
        {
            get => value;
            set => this.value = Convert(value);
        }

        public Quantity QuantityValue => Kind == ParameterKind.Double ? new Quantity((double)value, Unit)
            : throw new PalException("Parameter '" + Name + "' is not a quantity.");

        internal ParameterValue Clone() => new ParameterValue(Name, Kind, Unit, value);

        private object Convert(object newValue)
        {
            try
            {
                if (newValue == null && Kind != ParameterKind.String && Kind != ParameterKind.Ref)
                {
                    throw new InvalidCastException();
                }

                switch (Kind)
                {
                    case ParameterKind.Double:
                        return newValue is Quantity quantity ? quantity.ConvertTo(Unit?.Symbol).Value : System.Convert.ToDouble(newValue, CultureInfo.InvariantCulture);
                    case ParameterKind.Int:
                        return System.Convert.ToInt32(newValue, CultureInfo.InvariantCulture);
                    case ParameterKind.Bool:
                        return System.Convert.ToBoolean(newValue, CultureInfo.InvariantCulture);
                    case ParameterKind.String:
                        return newValue?.ToString();
                    case ParameterKind.Ref:
                        return (MachineObjectReference)newValue;
                    default:
                        return (Vector)newValue;
                }
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                throw new PalException("The value '" + newValue + "' does not fit parameter '" + Name + "' of type " + Kind + ".");
            }
        }
    }

    /// <summary>A copy of one object's data, detached from the machine.</summary>
    internal sealed class ObjectData : IMachineObjectData
    {
        private readonly List<ParameterValue> parameters;
        private readonly List<Vector> teachPoints;
        private readonly List<MachineObjectReference> children;

        internal ObjectData(int id, string name, IMachineObjectDescription description, IEnumerable<ParameterValue> parameters, IEnumerable<Vector> teachPoints, IEnumerable<MachineObjectReference> children)
        {
            ObjectId = id;
            Name = name;
            MachineObjectDescription = description;
            this.parameters = parameters.ToList();
            this.teachPoints = teachPoints.ToList();
            this.children = children.ToList();
        }

        public int ObjectId { get; }

        public string Name { get; set; }

        public IMachineObjectDescription MachineObjectDescription { get; }

        public IEnumerable<IParameter> Parameters => parameters.AsReadOnly();

        public IList<Vector> TeachPoints => teachPoints;

        public IEnumerable<MachineObjectReference> Children => children.AsReadOnly();

        public MachineObjectReference GetReference() => new MachineObjectReference(ObjectId, MachineObjectDescription.DescriptionName);

        public IParameter GetParameter(string parameterName) => parameters.FirstOrDefault(p => p.Name == parameterName);

        public T ToModelObject<T>() where T : class => MachineObjectModel.Create<T>(this);

        public IMachineObjectData CreateUpdateObject() =>
            new ObjectData(ObjectId, Name, MachineObjectDescription, parameters.Select(p => p.Clone()), teachPoints, children);

        public void SetValue(string parameterName, object value) => (GetParameter(parameterName)
            ?? throw new PalResourceNotAvailableException("Object '" + Name + "' has no parameter '" + parameterName + "'.")).Value = value;
    }

    /// <summary>A node with its subtrees.</summary>
    internal sealed class Tree<T> : ITree<T>
    {
        internal Tree(T node, IEnumerable<ITree<T>> children)
        {
            Node = node;
            Children = children.ToList();
        }

        public T Node { get; }

        public IEnumerable<ITree<T>> Children { get; }
    }
}
