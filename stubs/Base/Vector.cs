// Part of the stand-in for the PAL+ machine and its API (not the maker's code).
using System;
using Telbezo.Palplus.Base.Units;

namespace Telbezo.Palplus.Base.Mathematics
{
    /// <summary>A position or offset in space.</summary>
    public class Vector
    {
        /// <summary>The origin, (0, 0, 0) mm.</summary>
        public Vector()
            : this(new Quantity(0, "mm"), new Quantity(0, "mm"), new Quantity(0, "mm"))
        {
        }

        public Vector(Quantity x, Quantity y, Quantity z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Quantity X { get; }

        public Quantity Y { get; }

        public Quantity Z { get; }

        public static Vector operator -(Vector a, Vector b) => new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        /// <summary>Whether each component differs by at most epsilon (in metres).</summary>
        public bool EpsilonEquals(Vector other, double epsilon) => other != null
            && Math.Abs(X.ValueSI - other.X.ValueSI) <= epsilon
            && Math.Abs(Y.ValueSI - other.Y.ValueSI) <= epsilon
            && Math.Abs(Z.ValueSI - other.Z.ValueSI) <= epsilon;

        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }
}
