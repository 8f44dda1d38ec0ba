// Stand-in for HALCON's HTuple (HALCON can't be had here): a list of values (int, long, double, string or handle objects).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HalconDotNet
{
    /// <summary>
    /// Each element is a boxed int, long, double, string or a handle object (HShapeModel, ...).
    /// Overload rule: a parameter position of any stand-in member takes HTuple or a numeric type, never both,
    /// because HTuple converts implicitly from int, long, double and string and to double.
    /// </summary>
    public class HTuple : IDisposable
    {
        /// <summary>The elements, in order. Boxed int, long, double, string or a handle.</summary>
        internal List<object> Vals = new List<object>();

        public HTuple() { }
        public HTuple(int value) { Vals.Add(value); }
        public HTuple(long value) { Vals.Add(value); }
        public HTuple(double value) { Vals.Add(value); }
        public HTuple(string value) { Vals.Add(value); }
        public HTuple(HShapeModel handle) { Vals.Add(handle); }
        public HTuple(int[] values) { foreach (var v in values) Vals.Add(v); }
        public HTuple(long[] values) { foreach (var v in values) Vals.Add(v); }
        public HTuple(double[] values) { foreach (var v in values) Vals.Add(v); }
        public HTuple(string[] values) { foreach (var v in values) Vals.Add(v); }
        public HTuple(HShapeModel[] handles) { foreach (var v in handles) Vals.Add(v); }
        public HTuple(HTuple other) { Vals.AddRange(other.Vals); }

        /// <summary>Builds a tuple from already boxed elements (int, long, double, string or handle).</summary>
        internal static HTuple FromObjects(IEnumerable<object> values)
        {
            var t = new HTuple();
            t.Vals.AddRange(values);
            return t;
        }

        /// <summary>Empties the tuple; it stays usable (the indexer setter grows it again).</summary>
        public void Dispose() { Vals.Clear(); }

        public int Length => Vals.Count;
        public int TupleLength() => Vals.Count;

        /// <summary>Element i as a one-element tuple. The setter grows the tuple, filling gaps with int 0.</summary>
        public HTuple this[int index]
        {
            get
            {
                if (index < 0 || index >= Vals.Count) throw new IndexOutOfRangeException("HTuple index " + index + " out of 0.." + (Vals.Count - 1));
                return FromObjects(new[] { Vals[index] });
            }
            set
            {
                if (index < 0) throw new IndexOutOfRangeException("HTuple index " + index);
                if (value == null || value.Vals.Count == 0) throw new ArgumentException("HTuple element assignment needs a value");
                while (Vals.Count <= index) Vals.Add(0);
                Vals[index] = value.Vals[0];
            }
        }

        // ---- element access (element 0) ----

        /// <summary>Element 0 as a double (int and long elements are widened).</summary>
        public double D => ToDouble(First());
        /// <summary>Element 0 as an int (a double element is truncated toward zero, as a C# cast does).</summary>
        public int I => checked((int)ToLong(First()));
        /// <summary>Element 0 as a string (numbers are formatted with the invariant culture).</summary>
        public string S => First() is string s ? s : Format(First());

        public double[] DArr => Vals.Select(ToDouble).ToArray();
        public long[] LArr => Vals.Select(ToLong).ToArray();
        public string[] SArr => Vals.Select(v => v is string s ? s : Format(v)).ToArray();

        private object First()
        {
            if (Vals.Count == 0) throw new InvalidOperationException("HTuple is empty");
            return Vals[0];
        }

        internal static bool IsInteger(object v) => v is int || v is long;
        internal static bool IsNumber(object v) => v is int || v is long || v is double;

        internal static double ToDouble(object v)
        {
            switch (v)
            {
                case int i: return i;
                case long l: return l;
                case double d: return d;
                default: throw new InvalidCastException("HTuple element " + Format(v) + " is not a number");
            }
        }

        internal static long ToLong(object v)
        {
            switch (v)
            {
                case int i: return i;
                case long l: return l;
                case double d: return (long)d;
                default: throw new InvalidCastException("HTuple element " + Format(v) + " is not a number");
            }
        }

        /// <summary>An integer result stays int when it fits, else long.</summary>
        private static object Integer(long v) => v >= int.MinValue && v <= int.MaxValue ? (object)(int)v : v;

        private static string Format(object v)
        {
            switch (v)
            {
                case null: return "";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        public override string ToString()
        {
            if (Vals.Count == 1) return Format(Vals[0]);
            return "[" + string.Join(",", Vals.Select(Format)) + "]";
        }

        // ---- tuple operations ----

        public HTuple TupleConcat(HTuple other)
        {
            var t = FromObjects(Vals);
            if (other != null) t.Vals.AddRange(other.Vals);
            return t;
        }

        /// <summary>The largest element as a one-element tuple, keeping its type; fails on an empty tuple.</summary>
        public HTuple TupleMax() => Extreme(1);
        /// <summary>The smallest element as a one-element tuple, keeping its type; fails on an empty tuple.</summary>
        public HTuple TupleMin() => Extreme(-1);

        private HTuple Extreme(int sign)
        {
            if (Vals.Count == 0) throw new InvalidOperationException("TupleMax/TupleMin of an empty tuple");
            object best = Vals[0];
            foreach (var v in Vals.Skip(1))
                if (Compare(v, best) * sign > 0) best = v;
            return FromObjects(new[] { best });
        }

        public HTuple TupleRad() => Map(x => x * Math.PI / 180.0);
        public HTuple TupleDeg() => Map(x => x * 180.0 / Math.PI);
        public HTuple TupleSin() => Map(Math.Sin);
        public HTuple TupleCos() => Map(Math.Cos);

        private HTuple Map(Func<double, double> f) => FromObjects(Vals.Select(v => (object)f(ToDouble(v))));

        /// <summary>n copies of value's element 0, keeping its type (an int value stays int).</summary>
        public static HTuple TupleGenConst(HTuple length, HTuple value)
        {
            int n = length.I;
            var t = new HTuple();
            if (n <= 0) return t;
            object v = value.First();
            for (int i = 0; i < n; i++) t.Vals.Add(v);
            return t;
        }

        // ---- conversions ----

        public static implicit operator HTuple(int value) => new HTuple(value);
        public static implicit operator HTuple(long value) => new HTuple(value);
        public static implicit operator HTuple(double value) => new HTuple(value);
        public static implicit operator HTuple(string value) => new HTuple(value);
        public static implicit operator HTuple(HShapeModel handle) => new HTuple(handle);
        public static implicit operator HTuple(HShapeModel[] handles) => new HTuple(handles);
        /// <summary>Element 0 as a double.</summary>
        public static implicit operator double(HTuple t) => t.D;
        /// <summary>Element 0 as an int (a double element is truncated toward zero).</summary>
        public static explicit operator int(HTuple t) => t.I;

        // ---- operators: element-wise; a one-element operand is broadcast; int op int stays integer ----

        public static HTuple operator +(HTuple a, HTuple b) => Arith(a, b, '+');
        public static HTuple operator -(HTuple a, HTuple b) => Arith(a, b, '-');
        public static HTuple operator *(HTuple a, HTuple b) => Arith(a, b, '*');

        private static HTuple Arith(HTuple a, HTuple b, char op)
        {
            int na = a.Vals.Count, nb = b.Vals.Count;
            if (na == 0 || nb == 0) return new HTuple();
            if (na != nb && na != 1 && nb != 1) throw new ArgumentException("HTuple operands of lengths " + na + " and " + nb);
            int n = Math.Max(na, nb);
            var t = new HTuple();
            for (int i = 0; i < n; i++)
            {
                object x = a.Vals[na == 1 ? 0 : i], y = b.Vals[nb == 1 ? 0 : i];
                if (op == '+' && (x is string || y is string)) { t.Vals.Add(Format(x) + Format(y)); continue; }
                if (IsInteger(x) && IsInteger(y))
                {
                    long lx = ToLong(x), ly = ToLong(y);
                    t.Vals.Add(Integer(op == '+' ? lx + ly : op == '-' ? lx - ly : lx * ly));
                }
                else
                {
                    double dx = ToDouble(x), dy = ToDouble(y);
                    t.Vals.Add(op == '+' ? dx + dy : op == '-' ? dx - dy : dx * dy);
                }
            }
            return t;
        }

        /// <summary>Lexicographic: element by element (numbers by value, strings ordinally, numbers before strings), then by length.</summary>
        private static int CompareTuples(HTuple a, HTuple b)
        {
            int n = Math.Min(a.Vals.Count, b.Vals.Count);
            for (int i = 0; i < n; i++)
            {
                int c = Compare(a.Vals[i], b.Vals[i]);
                if (c != 0) return c;
            }
            return a.Vals.Count.CompareTo(b.Vals.Count);
        }

        private static int Compare(object x, object y)
        {
            bool nx = IsNumber(x), ny = IsNumber(y);
            if (nx && ny)
            {
                if (IsInteger(x) && IsInteger(y)) return ToLong(x).CompareTo(ToLong(y));
                return ToDouble(x).CompareTo(ToDouble(y));
            }
            if (nx) return -1;
            if (ny) return 1;
            if (x is string sx && y is string sy) return string.CompareOrdinal(sx, sy);
            throw new InvalidOperationException("HTuple handles cannot be compared");
        }

        public static bool operator <(HTuple a, HTuple b) => CompareTuples(a, b) < 0;
        public static bool operator >(HTuple a, HTuple b) => CompareTuples(a, b) > 0;
        public static bool operator <=(HTuple a, HTuple b) => CompareTuples(a, b) <= 0;
        public static bool operator >=(HTuple a, HTuple b) => CompareTuples(a, b) >= 0;
    }
}
