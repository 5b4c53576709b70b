// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using Telbezo.Palplus.Base.Exceptions;

namespace Telbezo.Palplus.Base.Units
{
    /// <summary>A unit of measure with its SI unit and display decimals.</summary>
    public class Unit
    {
        private readonly string siSymbol;

        internal Unit(string symbol, string siSymbol, double toSIFactor, int decimals)
        {
            Symbol = symbol;
            this.siSymbol = siSymbol;
            ToSIFactor = toSIFactor;
            Decimals = decimals;
        }

        public string Symbol { get; }

        /// <summary>"m" for lengths; the unit itself for others.</summary>
        public Unit SIUnit => siSymbol == Symbol ? this : UnitPool.GetUnit(siSymbol);

        /// <summary>Factor to the SI unit (mm: 0.001).</summary>
        public double ToSIFactor { get; }

        public int Decimals { get; }
    }

    /// <summary>Hands out units by symbol; unknown symbols are their own SI unit.</summary>
    public static class UnitPool
    {
        // symbol -> SI symbol, factor, default decimals
        private static readonly Dictionary<string, Tuple<string, double, int>> Known = new Dictionary<string, Tuple<string, double, int>>
        {
            { "m", Tuple.Create("m", 1.0, 4) },
            { "cm", Tuple.Create("m", 0.01, 2) },
            { "mm", Tuple.Create("m", 0.001, 2) },
            { "um", Tuple.Create("m", 1e-6, 0) },
            { "s", Tuple.Create("s", 1.0, 2) },
            { "ms", Tuple.Create("s", 0.001, 0) },
        };

        private static readonly Dictionary<string, Unit> Pool = new Dictionary<string, Unit>();

        /// <summary>The unit; null for an empty symbol.</summary>
        public static Unit GetUnit(string symbol, int decimals)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }

            lock (Pool)
            {
                var key = symbol + "|" + decimals;
                if (!Pool.TryGetValue(key, out var unit))
                {
                    unit = Known.TryGetValue(symbol, out var known) ? new Unit(symbol, known.Item1, known.Item2, decimals) : new Unit(symbol, symbol, 1.0, decimals);
                    Pool.Add(key, unit);
                }

                return unit;
            }
        }

        public static Unit GetUnit(string symbol) => GetUnit(symbol, symbol != null && Known.TryGetValue(symbol, out var known) ? known.Item3 : 2);
    }

    /// <summary>A value with a unit; default(Quantity) has no unit and counts as 0 in SI.</summary>
    public struct Quantity
    {
        public Quantity(double value, string unit)
            : this(value, UnitPool.GetUnit(unit))
        {
        }

        public Quantity(double value, Unit unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <summary>The value in <see cref="Unit"/>.</summary>
        public double Value { get; }

        /// <summary>The unit; null when unitless (a unitless value counts as SI).</summary>
        public Unit Unit { get; }

        public double ValueSI => Unit == null ? Value : Value * Unit.ToSIFactor;

        public static Quantity operator +(Quantity a, Quantity b) => FromSI(a.ValueSI + b.ValueSI, a.Unit ?? b.Unit, b.Unit);

        public static Quantity operator -(Quantity a, Quantity b) => FromSI(a.ValueSI - b.ValueSI, a.Unit ?? b.Unit, b.Unit);

        public static bool operator <(Quantity a, Quantity b) => a.ValueSI < b.ValueSI;

        public static bool operator >(Quantity a, Quantity b) => a.ValueSI > b.ValueSI;

        public static bool operator <=(Quantity a, Quantity b) => a.ValueSI <= b.ValueSI;

        public static bool operator >=(Quantity a, Quantity b) => a.ValueSI >= b.ValueSI;

        /// <summary>The same quantity in another unit of the same kind.</summary>
        public Quantity ConvertTo(string unit) => FromSI(ValueSI, UnitPool.GetUnit(unit), Unit);

        /// <summary>E.g. "12.5 mm" (rounded to the unit's decimals).</summary>
        public override string ToString() => Unit == null ? Value.ToString(CultureInfo.CurrentCulture)
            : Math.Round(Value, Math.Max(0, Math.Min(15, Unit.Decimals))).ToString(CultureInfo.CurrentCulture) + " " + Unit.Symbol;

        private static Quantity FromSI(double valueSI, Unit target, Unit other)
        {
            if (target != null && other != null && target.SIUnit.Symbol != other.SIUnit.Symbol)
            {
                throw new PalException("The units '" + target.Symbol + "' and '" + other.Symbol + "' do not fit together.");
            }

            return new Quantity(target == null ? valueSI : valueSI / target.ToSIFactor, target);
        }
    }
}
