// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Telbezo.Palplus.Base;
using Telbezo.Palplus.Base.Exceptions;
using Telbezo.Palplus.Base.Mathematics;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.Simulation
{
    /// <summary>Reads a machine file (format: see the comment at the top of stubs/machine.xml); errors are PalExceptions.</summary>
    internal sealed class MachineFile
    {
        private readonly string file;
        private readonly Dictionary<string, SimDescription> descriptions = new Dictionary<string, SimDescription>();
        private readonly List<SimObject> objects = new List<SimObject>();
        private readonly List<Tuple<XElement, ParameterValue>> refs = new List<Tuple<XElement, ParameterValue>>();

        private MachineFile(string file)
        {
            this.file = file;
        }

        internal static SimMachine Read(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new PalException("The machine file '" + file + "' was not found.");
            }

            try
            {
                return new MachineFile(file).Read(XDocument.Load(file, LoadOptions.SetLineInfo).Root);
            }
            catch (XmlException ex)
            {
                throw new PalException("The machine file '" + file + "' is not well-formed XML: " + ex.Message);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new PalException("The machine file '" + file + "' could not be read: " + ex.Message);
            }
        }

        private SimMachine Read(XElement root)
        {
            if (root.Name != "Machine")
            {
                throw Error(root, "the root element must be <Machine>.");
            }

            var elements = new Dictionary<SimDescription, XElement>();
            foreach (var element in root.Elements("Descriptions").Elements("Description"))
            {
                var name = Required(element, "Name");
                var access = (string)element.Attribute("AccessLevel");
                var level = AccessLevels.User | AccessLevels.SuperUser | AccessLevels.Service | AccessLevels.ServicePlus | AccessLevels.Admin;
                if (descriptions.ContainsKey(name) || (access != null && !Enum.TryParse(access, out level)))
                {
                    throw Error(element, "the description '" + name + "' is declared twice or has an unknown AccessLevel.");
                }

                var capabilities = ((string)element.Attribute("Capabilities") ?? string.Empty).Split(',').Select(c => c.Trim()).Where(c => c.Length > 0);
                descriptions[name] = new SimDescription(name, (string)element.Attribute("Base"), (string)element.Attribute("DisplayName") ?? name, level, capabilities);
                elements[descriptions[name]] = element;
            }

            foreach (var description in descriptions.Values.Where(d => d.BaseDescriptionName != null))
            {
                description.Base = Description(elements[description], description.BaseDescriptionName);
                for (var b = description.Base; b != null; b = b.Base)
                {
                    if (b == description)
                    {
                        throw Error(elements[description], "the description '" + description.DescriptionName + "' derives from itself.");
                    }
                }
            }

            var roots = root.Elements("Objects").Elements("Object").Select(e => ReadObject(e, null)).ToList();
            foreach (var reference in refs)
            {
                var text = (string)reference.Item1.Attribute("Value");
                var target = objects.FirstOrDefault(o => o.Name == text) ?? objects.FirstOrDefault(o => o.Id.ToString(CultureInfo.InvariantCulture) == text)
                    ?? throw Error(reference.Item1, "the referenced object '" + text + "' does not exist.");
                reference.Item2.Value = target.Reference;
            }

            return new SimMachine((string)root.Attribute("Name") ?? string.Empty, descriptions, roots);
        }

        private SimObject ReadObject(XElement element, SimObject parent)
        {
            if (!int.TryParse(Required(element, "Id"), out var id) || id <= 0 || objects.Any(o => o.Id == id))
            {
                throw Error(element, "Id must be a positive integer used once.");
            }

            var result = new SimObject(id, Required(element, "Name"), Description(element, Required(element, "Description")), parent);
            objects.Add(result);
            foreach (var child in element.Elements())
            {
                var unit = UnitPool.GetUnit((string)child.Attribute("Unit"));
                switch (child.Name.LocalName)
                {
                    case "Parameter":
                        var name = Required(child, "Name");
                        if (result.GetParameter(name) != null)
                        {
                            throw Error(child, "the parameter '" + name + "' is declared twice.");
                        }

                        result.Parameters.Add(ReadParameter(child, name, unit));
                        break;
                    case "TeachPoint":
                        result.TeachPoints.Add(ParseVector(child, unit));
                        break;
                    case "Object":
                        result.Children.Add(ReadObject(child, result));
                        break;
                    default:
                        throw Error(child, "unexpected element <" + child.Name.LocalName + ">.");
                }
            }

            return result;
        }

        private ParameterValue ReadParameter(XElement element, string name, Unit unit)
        {
            var text = (string)element.Attribute("Value") ?? string.Empty;
            switch (Required(element, "Type"))
            {
                case "double":
                    return new ParameterValue(name, ParameterKind.Double, unit, ParseDouble(element, text));
                case "int":
                    return new ParameterValue(name, ParameterKind.Int, unit, Parse(element, text, t => int.Parse(t, CultureInfo.InvariantCulture)));
                case "bool":
                    return new ParameterValue(name, ParameterKind.Bool, unit, Parse(element, text, t => bool.Parse(t)));
                case "string":
                    return new ParameterValue(name, ParameterKind.String, unit, text);
                case "ref":
                    var parameter = new ParameterValue(name, ParameterKind.Ref, unit, null);
                    if (text.Length > 0)
                    {
                        refs.Add(Tuple.Create(element, parameter));
                    }

                    return parameter;
                case "vector":
                    return new ParameterValue(name, ParameterKind.Vector, unit, ParseVector(element, unit));
                default:
                    throw Error(element, "the parameter type must be double, int, bool, string, ref or vector.");
            }
        }

        private Vector ParseVector(XElement element, Unit unit)
        {
            var parts = Required(element, "Value").Split(',');
            if (parts.Length != 3)
            {
                throw Error(element, "a vector needs three comma-separated numbers.");
            }

            var values = parts.Select(p => new Quantity(ParseDouble(element, p.Trim()), unit)).ToArray();
            return new Vector(values[0], values[1], values[2]);
        }

        private double ParseDouble(XElement element, string text) => (double)Parse(element, text, t => double.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture));

        private object Parse(XElement element, string text, Func<string, object> parse)
        {
            try
            {
                return parse(text);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw Error(element, "the value '" + text + "' is not valid.");
            }
        }

        private SimDescription Description(XElement element, string name) =>
            descriptions.TryGetValue(name, out var description) ? description : throw Error(element, "the description '" + name + "' is not declared.");

        private string Required(XElement element, string attribute)
        {
            var value = (string)element.Attribute(attribute);
            return !string.IsNullOrEmpty(value) ? value : throw Error(element, "<" + element.Name.LocalName + "> needs the attribute " + attribute + ".");
        }

        private PalException Error(XObject node, string message) =>
            new PalException("The machine file '" + file + "' is not valid: line " + ((IXmlLineInfo)node).LineNumber + ": " + message);
    }
}
