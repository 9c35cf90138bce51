// Stand-in for a MongoDB server, written for this project's tests: BSON comparison order, arithmetic and field paths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MongoDB.Bson;

namespace MongoServer
{
    public static class BsonOrder
    {
        // The server's order of types: MinKey, null, numbers, strings, documents, arrays, binary, ObjectId, bool, date, timestamp, regex, MaxKey.
        public static int Rank(BsonValue value)
        {
            switch (value.BsonType)
            {
                case BsonType.MinKey: return 1;
                case BsonType.Null: case BsonType.Undefined: return 2;
                case BsonType.Int32: case BsonType.Int64: case BsonType.Double: case BsonType.Decimal128: return 3;
                case BsonType.String: case BsonType.Symbol: return 4;
                case BsonType.Document: return 5;
                case BsonType.Array: return 6;
                case BsonType.Binary: return 7;
                case BsonType.ObjectId: return 8;
                case BsonType.Boolean: return 9;
                case BsonType.DateTime: return 10;
                case BsonType.Timestamp: return 11;
                case BsonType.RegularExpression: return 12;
                case BsonType.MaxKey: return 100;
                default: return 13;
            }
        }

        public static int Compare(BsonValue a, BsonValue b)
        {
            a = a ?? BsonNull.Value;
            b = b ?? BsonNull.Value;
            int rankA = Rank(a);
            int rankB = Rank(b);
            if (rankA != rankB)
            {
                return rankA < rankB ? -1 : 1;
            }
            switch (rankA)
            {
                case 3: return CompareNumbers(a, b);
                case 4: return Math.Sign(string.CompareOrdinal(Text(a), Text(b)));
                case 5:
                    {
                        BsonDocument x = a.AsBsonDocument;
                        BsonDocument y = b.AsBsonDocument;
                        for (int i = 0; i < Math.Min(x.ElementCount, y.ElementCount); i++)
                        {
                            BsonElement ex = x.GetElement(i);
                            BsonElement ey = y.GetElement(i);
                            int c = Rank(ex.Value).CompareTo(Rank(ey.Value));
                            if (c == 0) c = Math.Sign(string.CompareOrdinal(ex.Name, ey.Name));
                            if (c == 0) c = Compare(ex.Value, ey.Value);
                            if (c != 0) return c;
                        }
                        return x.ElementCount.CompareTo(y.ElementCount);
                    }
                case 6:
                    {
                        BsonArray x = a.AsBsonArray;
                        BsonArray y = b.AsBsonArray;
                        for (int i = 0; i < Math.Min(x.Count, y.Count); i++)
                        {
                            int c = Compare(x[i], y[i]);
                            if (c != 0) return c;
                        }
                        return x.Count.CompareTo(y.Count);
                    }
                case 7:
                    {
                        BsonBinaryData x = a.AsBsonBinaryData;
                        BsonBinaryData y = b.AsBsonBinaryData;
                        int c = x.Bytes.Length.CompareTo(y.Bytes.Length);
                        if (c == 0) c = ((int)x.SubType).CompareTo((int)y.SubType);
                        for (int i = 0; c == 0 && i < x.Bytes.Length; i++) c = x.Bytes[i].CompareTo(y.Bytes[i]);
                        return c;
                    }
                case 8: return a.AsObjectId.CompareTo(b.AsObjectId);
                case 9: return a.AsBoolean.CompareTo(b.AsBoolean);
                case 10: return a.AsBsonDateTime.MillisecondsSinceEpoch.CompareTo(b.AsBsonDateTime.MillisecondsSinceEpoch);
                case 11: return a.AsBsonTimestamp.Value.CompareTo(b.AsBsonTimestamp.Value);
                case 12: return Math.Sign(string.CompareOrdinal(a.AsBsonRegularExpression.ToString(), b.AsBsonRegularExpression.ToString()));
                case 13: return Math.Sign(string.CompareOrdinal(a.ToString(), b.ToString()));
                default: return 0;
            }
        }

        /// <summary>
        /// Mixed long and double pairs are compared as doubles here, so a long above 2^53 can
        /// compare equal to a nearby double, while the server compares such pairs exactly.
        /// </summary>
        private static int CompareNumbers(BsonValue a, BsonValue b)
        {
            if ((a.IsInt32 || a.IsInt64) && (b.IsInt32 || b.IsInt64))
            {
                return a.ToInt64().CompareTo(b.ToInt64());
            }
            if (a.IsDecimal128 || b.IsDecimal128)
            {
                return a.ToDecimal128().CompareTo(b.ToDecimal128());
            }
            return a.ToDouble().CompareTo(b.ToDouble());
        }

        public static bool IsNumber(BsonValue value)
        {
            return value != null && (value.IsInt32 || value.IsInt64 || value.IsDouble || value.IsDecimal128);
        }

        public static bool IsNullOrMissing(BsonValue value)
        {
            return value == null || value.IsBsonNull || value.IsBsonUndefined;
        }

        public static string Text(BsonValue value)
        {
            return value.IsBsonSymbol ? value.AsBsonSymbol.Name : value.AsString;
        }

        // Truthiness in aggregation expressions: false, null, missing and zero are false.
        public static bool IsTrue(BsonValue value)
        {
            if (IsNullOrMissing(value)) return false;
            if (value.IsBoolean) return value.AsBoolean;
            if (IsNumber(value)) return value.ToDouble() != 0;
            return true;
        }

        // A string that is equal for values the server considers equal (1, 1L and 1.0 give the same key).
        public static string Key(BsonValue value)
        {
            StringBuilder builder = new StringBuilder();
            AppendKey(builder, value ?? BsonNull.Value);
            return builder.ToString();
        }

        private static void AppendKey(StringBuilder builder, BsonValue value)
        {
            if (IsNumber(value))
            {
                // Numbers are keyed by their double value, so two different longs above 2^53 can
                // get the same key and count as duplicates here, while the server keeps them
                // apart.
                builder.Append("n:").Append(value.ToDouble().ToString("R"));
            }
            else if (value.IsBsonDocument)
            {
                builder.Append('{');
                foreach (BsonElement element in value.AsBsonDocument)
                {
                    builder.Append(element.Name).Append(':');
                    AppendKey(builder, element.Value);
                    builder.Append(',');
                }
                builder.Append('}');
            }
            else if (value.IsBsonArray)
            {
                builder.Append('[');
                foreach (BsonValue item in value.AsBsonArray)
                {
                    AppendKey(builder, item);
                    builder.Append(',');
                }
                builder.Append(']');
            }
            else
            {
                builder.Append(Rank(value)).Append(':').Append(value.IsString ? value.AsString : value.ToJson());
            }
        }

        // Arithmetic on two numbers keeps the widest type: decimal, then double, then long, then int.
        public static BsonValue Arithmetic(BsonValue a, BsonValue b, char op)
        {
            if (!IsNumber(a) || !IsNumber(b))
            {
                throw new CommandException(14, "TypeMismatch", "Cannot apply arithmetic to non-numeric values " + a + " and " + b);
            }
            if (a.IsDecimal128 || b.IsDecimal128)
            {
                // System.Decimal holds only 28 to 29 significant digits and a narrower range than
                // Decimal128's 34 digits, so a result here can round, or a large operand can
                // overflow, where the server keeps full precision.
                decimal x = a.ToDecimal();
                decimal y = b.ToDecimal();
                decimal r = op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : x / y;
                return new BsonDecimal128(new Decimal128(r));
            }
            if (a.IsDouble || b.IsDouble || op == '/')
            {
                double x = a.ToDouble();
                double y = b.ToDouble();
                return new BsonDouble(op == '+' ? x + y : op == '-' ? x - y : op == '*' ? x * y : x / y);
            }
            long p = a.ToInt64();
            long q = b.ToInt64();
            // A long result that overflows wraps around here, while the server's $add returns a
            // double when a long sum overflows.
            long result = op == '+' ? p + q : op == '-' ? p - q : p * q;
            if (a.IsInt32 && b.IsInt32 && result >= int.MinValue && result <= int.MaxValue)
            {
                return new BsonInt32((int)result);
            }
            return new BsonInt64(result);
        }

        // Aggregation-style path lookup: a path through an array maps over its elements. Null when missing.
        public static BsonValue Lookup(BsonValue current, string[] parts, int index)
        {
            if (index == parts.Length)
            {
                return current;
            }
            if (current is BsonDocument)
            {
                BsonValue child;
                return ((BsonDocument)current).TryGetValue(parts[index], out child) ? Lookup(child, parts, index + 1) : null;
            }
            if (current is BsonArray)
            {
                BsonArray result = new BsonArray();
                foreach (BsonValue item in (BsonArray)current)
                {
                    BsonValue child = (item is BsonDocument || item is BsonArray) ? Lookup(item, parts, index) : null;
                    if (child != null) result.Add(child);
                }
                return result;
            }
            return null;
        }

        public static BsonValue Lookup(BsonValue current, string path)
        {
            return Lookup(current, path.Split('.'), 0);
        }

        // Update-style path lookup: numeric parts index into arrays. Null when missing.
        public static BsonValue GetExact(BsonValue current, string path)
        {
            foreach (string part in path.Split('.'))
            {
                current = Child(current, part);
                if (current == null) return null;
            }
            return current;
        }

        private static BsonValue Child(BsonValue current, string name)
        {
            BsonValue child;
            int index;
            if (current is BsonDocument && ((BsonDocument)current).TryGetValue(name, out child)) return child;
            if (current is BsonArray && int.TryParse(name, out index) && index >= 0 && index < current.AsBsonArray.Count) return current[index];
            return null;
        }

        // Sets a dotted path, creating documents on the way and padding arrays with nulls.
        public static void SetPath(BsonDocument document, string path, BsonValue value)
        {
            string[] parts = path.Split('.');
            BsonValue current = document;
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                BsonValue child = last ? value : Child(current, parts[i]);
                if (!last && child != null && !(child is BsonDocument) && !(child is BsonArray))
                {
                    throw new CommandException(28, "PathNotViable", "Cannot create field '" + parts[i + 1] + "' in element {" + parts[i] + ": " + child + "}");
                }
                if (child == null || last)
                {
                    child = child ?? new BsonDocument();
                    int index;
                    if (current is BsonDocument)
                    {
                        ((BsonDocument)current)[parts[i]] = child;
                    }
                    else if (int.TryParse(parts[i], out index))
                    {
                        BsonArray array = (BsonArray)current;
                        while (array.Count <= index) array.Add(BsonNull.Value);
                        array[index] = child;
                    }
                    else
                    {
                        throw new CommandException(28, "PathNotViable", "Cannot create field '" + parts[i] + "' in an array");
                    }
                }
                current = child;
            }
        }

        // Removes a dotted path; a non-numeric part applied to an array removes it from each element.
        public static void RemovePath(BsonValue current, string[] parts, int index)
        {
            bool last = index == parts.Length - 1;
            int position;
            if (current is BsonDocument)
            {
                BsonDocument document = (BsonDocument)current;
                BsonValue child;
                if (last) document.Remove(parts[index]);
                else if (document.TryGetValue(parts[index], out child)) RemovePath(child, parts, index + 1);
            }
            else if (current is BsonArray && int.TryParse(parts[index], out position))
            {
                BsonArray array = (BsonArray)current;
                if (position >= array.Count) return;
                if (last) array[position] = BsonNull.Value;
                else RemovePath(array[position], parts, index + 1);
            }
            else if (current is BsonArray)
            {
                foreach (BsonValue item in (BsonArray)current) RemovePath(item, parts, index);
            }
        }

        // Sorts stably by a sort specification; an array field sorts by its smallest (ascending) or largest (descending) element.
        public static List<BsonDocument> Sort(IEnumerable<BsonDocument> documents, BsonDocument spec)
        {
            List<KeyValuePair<string[], int>> keys = spec.Elements
                .Where(e => !e.Value.IsBsonDocument)
                .Select(e => new KeyValuePair<string[], int>(e.Name.Split('.'), e.Value.ToInt32() < 0 ? -1 : 1))
                .ToList();
            Comparer<BsonValue[]> comparer = Comparer<BsonValue[]>.Create((x, y) =>
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    int c = Compare(x[i], y[i]) * keys[i].Value;
                    if (c != 0) return c;
                }
                return 0;
            });
            return documents
                .Select(d => new { Document = d, Keys = keys.Select(k => SortKey(d, k.Key, k.Value)).ToArray() })
                .OrderBy(x => x.Keys, comparer)
                .Select(x => x.Document)
                .ToList();
        }

        private static BsonValue SortKey(BsonDocument document, string[] path, int direction)
        {
            BsonValue value = Lookup(document, path, 0) ?? BsonNull.Value;
            if (!value.IsBsonArray)
            {
                return value;
            }
            BsonArray array = value.AsBsonArray;
            if (array.Count == 0)
            {
                return BsonNull.Value;
            }
            return direction > 0 ? array.OrderBy(v => v, Comparer<BsonValue>.Create(Compare)).First()
                                 : array.OrderBy(v => v, Comparer<BsonValue>.Create(Compare)).Last();
        }
    }
}
