// Stand-in for a MongoDB server, written for this project's tests: matching documents against query filters.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MongoDB.Bson;

namespace MongoServer
{
    public static class QueryMatcher
    {
        public static bool Matches(BsonDocument document, BsonDocument query)
        {
            if (query == null)
            {
                return true;
            }
            foreach (BsonElement element in query)
            {
                bool ok;
                switch (element.Name)
                {
                    case "$and": ok = element.Value.AsBsonArray.All(q => Matches(document, q.AsBsonDocument)); break;
                    case "$or": ok = element.Value.AsBsonArray.Any(q => Matches(document, q.AsBsonDocument)); break;
                    case "$nor": ok = !element.Value.AsBsonArray.Any(q => Matches(document, q.AsBsonDocument)); break;
                    case "$expr": ok = BsonOrder.IsTrue(Expressions.Evaluate(element.Value, document)); break;
                    case "$comment": ok = true; break;
                    // Top-level names such as $where, $text or $jsonSchema reach this branch and
                    // are looked up as field paths, where a real server evaluates them or fails
                    // with an unknown top level operator error.
                    default: ok = MatchField(document, element.Name, element.Value); break;
                }
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsOperatorDocument(BsonValue value)
        {
            return value is BsonDocument && value.AsBsonDocument.ElementCount > 0 && value.AsBsonDocument.GetElement(0).Name.StartsWith("$");
        }

        private static bool MatchField(BsonDocument document, string path, BsonValue condition)
        {
            if (IsOperatorDocument(condition))
            {
                return MatchOperators(document, path, condition.AsBsonDocument);
            }
            return MatchEquals(Values(document, path, true), condition);
        }

        // Values at a path. Arrays on the way are searched element by element; with expandLeaf an array
        // at the end of the path gives both itself and its elements. Empty when the path is missing.
        public static List<BsonValue> Values(BsonDocument document, string path, bool expandLeaf)
        {
            List<BsonValue> values = new List<BsonValue>();
            Collect(document, path.Split('.'), 0, expandLeaf, values);
            return values;
        }

        private static void Collect(BsonValue current, string[] parts, int index, bool expandLeaf, List<BsonValue> values)
        {
            if (index == parts.Length)
            {
                values.Add(current);
                if (expandLeaf && current.IsBsonArray) values.AddRange(current.AsBsonArray);
                return;
            }
            BsonValue child;
            int position;
            if (current is BsonDocument && current.AsBsonDocument.TryGetValue(parts[index], out child))
            {
                Collect(child, parts, index + 1, expandLeaf, values);
            }
            else if (current is BsonArray)
            {
                BsonArray array = current.AsBsonArray;
                if (int.TryParse(parts[index], out position) && position >= 0 && position < array.Count)
                {
                    Collect(array[position], parts, index + 1, expandLeaf, values);
                }
                foreach (BsonValue item in array)
                {
                    if (item is BsonDocument) Collect(item, parts, index, expandLeaf, values);
                }
            }
        }

        private static bool MatchEquals(List<BsonValue> values, BsonValue target)
        {
            if (target.IsBsonRegularExpression)
            {
                Regex regex = target.AsBsonRegularExpression.ToRegex();
                return values.Any(v => (v.IsString && regex.IsMatch(v.AsString)) || BsonOrder.Compare(v, target) == 0);
            }
            if (target.IsBsonNull)
            {
                return values.Count == 0 || values.Any(v => v.IsBsonNull || v.IsBsonUndefined);
            }
            return values.Any(v => BsonOrder.Compare(v, target) == 0);
        }

        private static bool MatchOperators(BsonDocument document, string path, BsonDocument operators)
        {
            List<BsonValue> values = Values(document, path, true);
            foreach (BsonElement op in operators)
            {
                BsonValue arg = op.Value;
                bool ok;
                switch (op.Name)
                {
                    case "$eq": ok = MatchEquals(values, arg); break;
                    case "$ne": ok = !MatchEquals(values, arg); break;
                    case "$gt": ok = values.Any(v => Comparable(v, arg) && BsonOrder.Compare(v, arg) > 0); break;
                    case "$gte": ok = values.Any(v => Comparable(v, arg) && BsonOrder.Compare(v, arg) >= 0); break;
                    case "$lt": ok = values.Any(v => Comparable(v, arg) && BsonOrder.Compare(v, arg) < 0); break;
                    case "$lte": ok = values.Any(v => Comparable(v, arg) && BsonOrder.Compare(v, arg) <= 0); break;
                    case "$in": ok = arg.AsBsonArray.Any(item => MatchEquals(values, item)); break;
                    case "$nin": ok = !arg.AsBsonArray.Any(item => MatchEquals(values, item)); break;
                    case "$exists": ok = (values.Count > 0) == BsonOrder.IsTrue(arg); break;
                    case "$size": ok = Values(document, path, false).Any(v => v.IsBsonArray && v.AsBsonArray.Count == arg.ToInt32()); break;
                    case "$all": ok = arg.AsBsonArray.Count > 0 && arg.AsBsonArray.All(item => IsOperatorDocument(item)
                        ? MatchOperators(document, path, item.AsBsonDocument) : MatchEquals(values, item)); break;
                    case "$elemMatch":
                        ok = Values(document, path, false).Any(v => v.IsBsonArray && v.AsBsonArray.Any(item => ElementMatches(item, arg.AsBsonDocument)));
                        break;
                    case "$not":
                        ok = arg.IsBsonRegularExpression ? !MatchEquals(values, arg) : !MatchOperators(document, path, arg.AsBsonDocument);
                        break;
                    case "$regex":
                        {
                            BsonValue options = operators.GetValue("$options", "");
                            BsonRegularExpression regex = arg.IsBsonRegularExpression
                                ? new BsonRegularExpression(arg.AsBsonRegularExpression.Pattern, options.AsString == "" ? arg.AsBsonRegularExpression.Options : options.AsString)
                                : new BsonRegularExpression(arg.AsString, options.AsString);
                            ok = MatchEquals(values, regex);
                            break;
                        }
                    case "$options": ok = true; break;
                    case "$type":
                        {
                            BsonArray types = arg.IsBsonArray ? arg.AsBsonArray : new BsonArray { arg };
                            ok = values.Any(v => types.Any(t => TypeMatches(v, t)));
                            break;
                        }
                    case "$mod":
                        // A zero divisor throws DivideByZeroException here as soon as a numeric
                        // value is present, where a real server rejects the query with a BadValue
                        // error.
                        ok = values.Any(v => BsonOrder.IsNumber(v) && v.ToInt64() % arg[0].ToInt64() == arg[1].ToInt64());
                        break;
                    default:
                        // Operators such as $bitsAllSet, $geoWithin or $near land here and fail as
                        // unknown, though a real server supports them.
                        throw CommandException.BadValue("unknown operator: " + op.Name);
                }
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        // Comparisons only match values of the same kind (numbers with numbers, strings with strings, ...).
        private static bool Comparable(BsonValue value, BsonValue arg)
        {
            return BsonOrder.Rank(value) == BsonOrder.Rank(arg) || arg.IsBsonMinKey || arg.IsBsonMaxKey;
        }

        // $elemMatch: operator conditions apply to the element itself, otherwise the element is matched as a document.
        private static bool ElementMatches(BsonValue item, BsonDocument condition)
        {
            string first = condition.ElementCount > 0 ? condition.GetElement(0).Name : "";
            if (first.StartsWith("$") && first != "$and" && first != "$or" && first != "$nor" && first != "$expr")
            {
                return MatchOperators(new BsonDocument("v", item), "v", condition);
            }
            return item is BsonDocument && Matches(item.AsBsonDocument, condition);
        }

        private static readonly Dictionary<string, int> TypeAliases = new Dictionary<string, int>
        {
            { "double", 1 }, { "string", 2 }, { "object", 3 }, { "array", 4 }, { "binData", 5 }, { "undefined", 6 },
            { "objectId", 7 }, { "bool", 8 }, { "date", 9 }, { "null", 10 }, { "regex", 11 }, { "int", 16 },
            { "timestamp", 17 }, { "long", 18 }, { "decimal", 19 }, { "minKey", -1 }, { "maxKey", 127 }
        };

        private static bool TypeMatches(BsonValue value, BsonValue type)
        {
            if (type.IsString && type.AsString == "number")
            {
                return BsonOrder.IsNumber(value);
            }
            // An unknown alias name throws KeyNotFoundException from the dictionary rather than
            // the BadValue error a real server returns.
            int code = type.IsString ? TypeAliases[type.AsString] : type.ToInt32();
            return (int)value.BsonType == code;
        }
    }
}
