// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Reflection;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.ParameterFramework;
using Telbezo.Palplus.PalPlusApi;

namespace Telbezo.Palplus.PalPlusObjects.MachineObjects
{
    /// <summary>Base of the model objects: typed parameters on the data of one machine object.</summary>
    public abstract class MachineObjectModel : IMachineObjectData
    {
        private readonly IMachineObjectData data;

        internal MachineObjectModel(IMachineObjectData data)
        {
            this.data = data;
        }

        public int ObjectId => data.ObjectId;

        public string Name
        {
            get => data.Name;
            set => data.Name = value;
        }

        public IMachineObjectDescription MachineObjectDescription => data.MachineObjectDescription;

        public IEnumerable<IParameter> Parameters => data.Parameters;

        public IList<Vector> TeachPoints => data.TeachPoints;

        public IEnumerable<MachineObjectReference> Children => data.Children;

        public MachineObjectReference GetReference() => data.GetReference();

        public IParameter GetParameter(string parameterName) => data.GetParameter(parameterName);

        public T ToModelObject<T>() where T : class => data.ToModelObject<T>();

        public IMachineObjectData CreateUpdateObject() => data.CreateUpdateObject();

        public void SetValue(string parameterName, object value) => data.SetValue(parameterName, value);

        /// <summary>T around the data when the data's description is T's TypeName or derives from it, else null.</summary>
        internal static T Create<T>(IMachineObjectData data) where T : class
        {
            var type = typeof(T);
            if (!typeof(MachineObjectModel).IsAssignableFrom(type))
            {
                return data as T;
            }

            var typeName = type.GetField("TypeName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string;
            return type.IsAbstract || typeName == null || !data.MachineObjectDescription.IsDerivedFrom(typeName) ? null
                : (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { data }, null);
        }

        /// <summary>The typed parameter; throws PalResourceNotAvailableException when the object lacks it.</summary>
        internal Parameter<T> Get<T>(string parameterName) => new Parameter<T>(data.GetParameter(parameterName)
            ?? throw new PalResourceNotAvailableException("Object '" + Name + "' has no parameter '" + parameterName + "'."));
    }
}
