// Stand-in for a MongoDB server, written for this project's tests: aggregation expressions ($add, $cond, $year, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    public static class Expressions
    {
        // Evaluates an expression against a document; C# null stands for a missing value.
        public static BsonValue Evaluate(BsonValue expression, BsonDocument root, Dictionary<string, BsonValue> variables = null)
        {
            if (expression is BsonString)
            {
                string text = expression.AsString;
                if (text.StartsWith("$$"))
                {
                    string[] parts = text.Substring(2).Split('.');
                    BsonValue value;
                    // Only ROOT, CURRENT and REMOVE are built in here, so $$NOW or $$CLUSTER_TIME
                    // fall through to the undefined-variable error, whereas a MongoDB server
                    // resolves them to the current time.
                    if (parts[0] == "ROOT" || parts[0] == "CURRENT") value = root;
                    else if (parts[0] == "REMOVE") value = null;
                    else if (variables == null || !variables.TryGetValue(parts[0], out value))
                        throw new CommandException(17276, "Location17276", "Use of undefined variable: " + parts[0]);
                    return value == null ? null : BsonOrder.Lookup(value, parts, 1);
                }
                return text.StartsWith("$") ? BsonOrder.Lookup(root, text.Substring(1)) : expression;
            }
            if (expression is BsonArray)
            {
                return new BsonArray(expression.AsBsonArray.Select(e => Evaluate(e, root, variables) ?? BsonNull.Value));
            }
            if (expression is BsonDocument)
            {
                BsonDocument document = expression.AsBsonDocument;
                if (document.ElementCount == 1 && document.GetElement(0).Name.StartsWith("$"))
                {
                    return Operator(document.GetElement(0).Name, document[0], root, variables);
                }
                BsonDocument result = new BsonDocument();
                foreach (BsonElement element in document)
                {
                    BsonValue value = Evaluate(element.Value, root, variables);
                    if (value != null) result[element.Name] = value;
                }
                return result;
            }
            return expression;
        }

        private static readonly HashSet<string> NamedArguments = new HashSet<string>
        {
            "$literal", "$cond", "$switch", "$filter", "$map", "$reduce", "$let", "$trim", "$ltrim", "$rtrim", "$regexMatch", "$dateToString", "$dateTrunc"
        };

        private static BsonValue Operator(string name, BsonValue arg, BsonDocument root, Dictionary<string, BsonValue> vars)
        {
            Func<BsonValue, BsonValue> eval = e => Evaluate(e, root, vars);
            // Operators with named arguments, and $cond/$switch, evaluate their arguments themselves, only as needed.
            List<BsonValue> args = NamedArguments.Contains(name) ? null
                : arg is BsonArray ? arg.AsBsonArray.Select(eval).ToList() : new List<BsonValue> { eval(arg) };
            switch (name)
            {
                case "$literal": return arg;
                case "$add":
                    {
                        if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                        BsonValue date = args.FirstOrDefault(a => a.IsValidDateTime);
                        BsonValue sum = new BsonInt32(0);
                        foreach (BsonValue a in args.Where(a => !a.IsValidDateTime)) sum = BsonOrder.Arithmetic(sum, a, '+');
                        return date == null ? sum : new BsonDateTime(date.AsBsonDateTime.MillisecondsSinceEpoch + sum.ToInt64());
                    }
                case "$subtract":
                    {
                        if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                        if (args[0].IsValidDateTime && args[1].IsValidDateTime)
                            return new BsonInt64(args[0].AsBsonDateTime.MillisecondsSinceEpoch - args[1].AsBsonDateTime.MillisecondsSinceEpoch);
                        if (args[0].IsValidDateTime)
                            return new BsonDateTime(args[0].AsBsonDateTime.MillisecondsSinceEpoch - args[1].ToInt64());
                        return BsonOrder.Arithmetic(args[0], args[1], '-');
                    }
                case "$multiply":
                    {
                        if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                        BsonValue product = new BsonInt32(1);
                        foreach (BsonValue a in args) product = BsonOrder.Arithmetic(product, a, '*');
                        return product;
                    }
                case "$divide":
                    if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                    if (BsonOrder.IsNumber(args[1]) && args[1].ToDouble() == 0) throw CommandException.BadValue("can't $divide by zero");
                    return BsonOrder.Arithmetic(args[0], args[1], '/');
                case "$mod":
                    if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                    // The remainder is taken with floor division, so it follows the divisor's
                    // sign: [-5, 3] gives -5 - 3 * -2 = 1, while a MongoDB server keeps the
                    // dividend's sign and returns -2.
                    return BsonOrder.Arithmetic(args[0], BsonOrder.Arithmetic(args[1], new BsonInt64((long)Math.Floor(args[0].ToDouble() / args[1].ToDouble())), '*'), '-');
                case "$abs": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)new BsonDouble(Math.Abs(args[0].ToDouble()));
                case "$floor": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)new BsonDouble(Math.Floor(args[0].ToDouble()));
                case "$ceil": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)new BsonDouble(Math.Ceiling(args[0].ToDouble()));
                case "$round":
                    if (BsonOrder.IsNullOrMissing(args[0])) return BsonNull.Value;
                    // Math.Round throws for a negative number of places, so a $round to tens or
                    // hundreds fails in this stub, while a MongoDB server accepts negative places
                    // and rounds to the left of the decimal point.
                    if (args[0].IsDecimal128) return new BsonDecimal128(new Decimal128(Math.Round(args[0].ToDecimal(), args.Count > 1 ? args[1].ToInt32() : 0, MidpointRounding.ToEven)));
                    return new BsonDouble(Math.Round(args[0].ToDouble(), args.Count > 1 ? args[1].ToInt32() : 0, MidpointRounding.ToEven));
                case "$sum": case "$avg": case "$min": case "$max":
                    {
                        List<BsonValue> items = args.Count == 1 && args[0] != null && args[0].IsBsonArray ? args[0].AsBsonArray.ToList() : args;
                        return Accumulate(name, items.Where(v => v != null).ToList());
                    }
                case "$eq": return BsonOrder.Compare(args[0], args[1]) == 0;
                case "$ne": return BsonOrder.Compare(args[0], args[1]) != 0;
                case "$gt": return BsonOrder.Compare(args[0], args[1]) > 0;
                case "$gte": return BsonOrder.Compare(args[0], args[1]) >= 0;
                case "$lt": return BsonOrder.Compare(args[0], args[1]) < 0;
                case "$lte": return BsonOrder.Compare(args[0], args[1]) <= 0;
                case "$cmp": return BsonOrder.Compare(args[0], args[1]);
                case "$and": return args.All(BsonOrder.IsTrue);
                case "$or": return args.Any(BsonOrder.IsTrue);
                case "$not": return !BsonOrder.IsTrue(args[0]);
                case "$cond":
                    {
                        BsonValue condition = arg is BsonArray ? arg[0] : arg["if"];
                        BsonValue then = arg is BsonArray ? arg[1] : arg["then"];
                        BsonValue otherwise = arg is BsonArray ? arg[2] : arg["else"];
                        return BsonOrder.IsTrue(eval(condition)) ? eval(then) : eval(otherwise);
                    }
                case "$ifNull":
                    return args.FirstOrDefault(a => !BsonOrder.IsNullOrMissing(a)) ?? args.Last();
                case "$switch":
                    foreach (BsonValue branch in arg["branches"].AsBsonArray)
                    {
                        if (BsonOrder.IsTrue(eval(branch["case"]))) return eval(branch["then"]);
                    }
                    if (!arg.AsBsonDocument.Contains("default")) throw CommandException.BadValue("$switch could not find a matching branch");
                    return eval(arg["default"]);
                case "$in": return args[1].AsBsonArray.Any(v => BsonOrder.Compare(v, args[0]) == 0);
                case "$size":
                    if (args[0] == null || !args[0].IsBsonArray) throw CommandException.BadValue("The argument to $size must be an array");
                    return args[0].AsBsonArray.Count;
                case "$arrayElemAt":
                    {
                        if (BsonOrder.IsNullOrMissing(args[0])) return BsonNull.Value;
                        BsonArray array = args[0].AsBsonArray;
                        int index = args[1].ToInt32();
                        if (index < 0) index += array.Count;
                        return index >= 0 && index < array.Count ? array[index] : null;
                    }
                case "$first": return args[0] == null || !args[0].IsBsonArray ? args[0] : args[0].AsBsonArray.FirstOrDefault();
                case "$last": return args[0] == null || !args[0].IsBsonArray ? args[0] : args[0].AsBsonArray.LastOrDefault();
                case "$isArray": return args[0] != null && args[0].IsBsonArray;
                case "$concatArrays":
                    if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                    return new BsonArray(args.SelectMany(a => a.AsBsonArray));
                case "$reverseArray": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)new BsonArray(args[0].AsBsonArray.Reverse());
                case "$indexOfArray": return args[0].AsBsonArray.ToList().FindIndex(v => BsonOrder.Compare(v, args[1]) == 0);
                case "$slice":
                    {
                        List<BsonValue> items = args[0].AsBsonArray.ToList();
                        int start = args.Count == 3 ? args[1].ToInt32() : (args[1].ToInt32() < 0 ? Math.Max(0, items.Count + args[1].ToInt32()) : 0);
                        if (start < 0) start = Math.Max(0, items.Count + start);
                        int count = args.Count == 3 ? args[2].ToInt32() : Math.Abs(args[1].ToInt32());
                        return new BsonArray(items.Skip(start).Take(count));
                    }
                case "$filter": case "$map":
                    {
                        BsonValue input = eval(arg["input"]);
                        if (BsonOrder.IsNullOrMissing(input)) return BsonNull.Value;
                        string alias = arg.AsBsonDocument.GetValue("as", "this").AsString;
                        BsonArray result = new BsonArray();
                        foreach (BsonValue item in input.AsBsonArray)
                        {
                            Dictionary<string, BsonValue> inner = vars == null ? new Dictionary<string, BsonValue>() : new Dictionary<string, BsonValue>(vars);
                            inner[alias] = item;
                            if (name == "$map") result.Add(Evaluate(arg["in"], root, inner) ?? BsonNull.Value);
                            else if (BsonOrder.IsTrue(Evaluate(arg["cond"], root, inner))) result.Add(item);
                        }
                        return result;
                    }
                case "$reduce":
                    {
                        BsonValue input = eval(arg["input"]);
                        if (BsonOrder.IsNullOrMissing(input)) return BsonNull.Value;
                        BsonValue value = eval(arg["initialValue"]);
                        foreach (BsonValue item in input.AsBsonArray)
                        {
                            Dictionary<string, BsonValue> inner = vars == null ? new Dictionary<string, BsonValue>() : new Dictionary<string, BsonValue>(vars);
                            inner["this"] = item;
                            inner["value"] = value;
                            value = Evaluate(arg["in"], root, inner);
                        }
                        return value;
                    }
                case "$let":
                    {
                        Dictionary<string, BsonValue> inner = vars == null ? new Dictionary<string, BsonValue>() : new Dictionary<string, BsonValue>(vars);
                        foreach (BsonElement v in arg["vars"].AsBsonDocument) inner[v.Name] = eval(v.Value);
                        return Evaluate(arg["in"], root, inner);
                    }
                case "$mergeObjects":
                    {
                        List<BsonValue> items = args.Count == 1 && args[0] != null && args[0].IsBsonArray ? args[0].AsBsonArray.ToList() : args;
                        BsonDocument merged = new BsonDocument();
                        foreach (BsonValue item in items.Where(i => i != null && i.IsBsonDocument)) merged.Merge(item.AsBsonDocument, true);
                        return merged;
                    }
                case "$concat":
                    if (args.Any(BsonOrder.IsNullOrMissing)) return BsonNull.Value;
                    return string.Concat(args.Select(a => a.AsString));
                case "$toLower": return BsonOrder.IsNullOrMissing(args[0]) ? "" : ToText(args[0]).ToLowerInvariant();
                case "$toUpper": return BsonOrder.IsNullOrMissing(args[0]) ? "" : ToText(args[0]).ToUpperInvariant();
                // Both operators return the UTF-16 length of the string. A MongoDB server counts
                // code points for $strLenCP and UTF-8 bytes for $strLenBytes, so the results
                // differ for any non-ASCII text: for example, "é" gives 1 here but 2 from
                // $strLenBytes.
                case "$strLenCP": case "$strLenBytes": return args[0].AsString.Length;
                case "$substr": case "$substrCP": case "$substrBytes":
                    {
                        string text = BsonOrder.IsNullOrMissing(args[0]) ? "" : ToText(args[0]);
                        // Start and length are counted in UTF-16 characters for all three
                        // operators, where a MongoDB server counts UTF-8 bytes for $substrBytes
                        // and code points for $substrCP.
                        int start = Math.Min(Math.Max(0, args[1].ToInt32()), text.Length);
                        int length = args[2].ToInt32();
                        return text.Substring(start, length < 0 ? text.Length - start : Math.Min(length, text.Length - start));
                    }
                case "$indexOfCP": case "$indexOfBytes":
                    // Only the string and substring arguments are read; the optional start and end
                    // positions that a MongoDB server accepts are ignored.
                    return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)args[0].AsString.IndexOf(args[1].AsString, StringComparison.Ordinal);
                case "$split":
                    return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)new BsonArray(args[0].AsString.Split(new[] { args[1].AsString }, StringSplitOptions.None));
                case "$trim": case "$ltrim": case "$rtrim":
                    {
                        BsonValue input = eval(arg["input"]);
                        if (BsonOrder.IsNullOrMissing(input)) return BsonNull.Value;
                        char[] chars = arg.AsBsonDocument.Contains("chars") ? eval(arg["chars"]).AsString.ToCharArray() : null;
                        return name == "$trim" ? input.AsString.Trim(chars) : name == "$ltrim" ? input.AsString.TrimStart(chars) : input.AsString.TrimEnd(chars);
                    }
                case "$strcasecmp": return Math.Sign(string.Compare(ToText(args[0]), ToText(args[1]), StringComparison.OrdinalIgnoreCase));
                case "$regexMatch":
                    {
                        BsonValue input = eval(arg["input"]);
                        BsonValue regex = eval(arg["regex"]);
                        string options = arg.AsBsonDocument.Contains("options") ? eval(arg["options"]).AsString : "";
                        BsonRegularExpression expression = regex.IsBsonRegularExpression ? regex.AsBsonRegularExpression : new BsonRegularExpression(regex.AsString, options);
                        return input != null && input.IsString && expression.ToRegex().IsMatch(input.AsString);
                    }
                case "$year": case "$month": case "$dayOfMonth": case "$hour": case "$minute": case "$second":
                case "$millisecond": case "$dayOfWeek": case "$dayOfYear":
                    {
                        // Only the date field of the document form is read, so a timezone argument
                        // is ignored and fields are always taken in UTC, unlike a MongoDB server,
                        // which converts to the given zone first.
                        BsonValue input = arg is BsonDocument && arg.AsBsonDocument.Contains("date") ? eval(arg["date"]) : args[0];
                        if (BsonOrder.IsNullOrMissing(input)) return BsonNull.Value;
                        DateTime date = input.ToUniversalTime();
                        switch (name)
                        {
                            case "$year": return date.Year;
                            case "$month": return date.Month;
                            case "$dayOfMonth": return date.Day;
                            case "$hour": return date.Hour;
                            case "$minute": return date.Minute;
                            case "$second": return date.Second;
                            case "$millisecond": return date.Millisecond;
                            case "$dayOfWeek": return (int)date.DayOfWeek + 1;
                            default: return date.DayOfYear;
                        }
                    }
                case "$dateToString":
                    {
                        BsonValue input = eval(arg["date"]);
                        if (BsonOrder.IsNullOrMissing(input)) return BsonNull.Value;
                        // Only %Y %m %d %H %M %S %L %j and %% are replaced; other specifiers such
                        // as %w or %U stay as literal text, and timezone and onNull are ignored,
                        // all of which a MongoDB server handles.
                        string format = arg.AsBsonDocument.GetValue("format", "%Y-%m-%dT%H:%M:%S.%LZ").AsString;
                        DateTime date = input.ToUniversalTime();
                        return format.Replace("%Y", date.ToString("yyyy")).Replace("%m", date.ToString("MM")).Replace("%d", date.ToString("dd"))
                            .Replace("%H", date.ToString("HH")).Replace("%M", date.ToString("mm")).Replace("%S", date.ToString("ss"))
                            .Replace("%L", date.ToString("fff")).Replace("%j", date.DayOfYear.ToString("000")).Replace("%%", "%");
                    }
                case "$dateTrunc":
                    {
                        BsonValue input = eval(arg["date"]);
                        if (BsonOrder.IsNullOrMissing(input)) return BsonNull.Value;
                        DateTime d = input.ToUniversalTime();
                        switch (eval(arg["unit"]).AsString)
                        {
                            case "year": return new BsonDateTime(new DateTime(d.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                            case "month": return new BsonDateTime(new DateTime(d.Year, d.Month, 1, 0, 0, 0, DateTimeKind.Utc));
                            case "day": return new BsonDateTime(d.Date);
                            case "hour": return new BsonDateTime(new DateTime(d.Year, d.Month, d.Day, d.Hour, 0, 0, DateTimeKind.Utc));
                            case "minute": return new BsonDateTime(new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0, DateTimeKind.Utc));
                            // Every unit not listed above, including week, quarter and second,
                            // truncates to the second, and binSize and timezone are ignored; a
                            // MongoDB server truncates to the named unit in multiples of binSize.
                            default: return new BsonDateTime(new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, DateTimeKind.Utc));
                        }
                    }
                case "$toString": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)ToText(args[0]);
                case "$toInt": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)(args[0].IsString ? int.Parse(args[0].AsString, CultureInfo.InvariantCulture) : args[0].ToInt32());
                case "$toLong": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)(args[0].IsString ? long.Parse(args[0].AsString, CultureInfo.InvariantCulture) : args[0].ToInt64());
                case "$toDouble": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)(args[0].IsString ? double.Parse(args[0].AsString, CultureInfo.InvariantCulture) : args[0].ToDouble());
                case "$toDecimal":
                    return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value
                        : (BsonValue)new BsonDecimal128(args[0].IsString ? Decimal128.Parse(args[0].AsString) : args[0].ToDecimal128());
                case "$toBool": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)BsonOrder.IsTrue(args[0]);
                case "$toObjectId": return BsonOrder.IsNullOrMissing(args[0]) ? BsonNull.Value : (BsonValue)(args[0].IsObjectId ? args[0] : new BsonObjectId(ObjectId.Parse(args[0].AsString)));
                case "$toDate":
                    if (BsonOrder.IsNullOrMissing(args[0])) return BsonNull.Value;
                    if (args[0].IsString) return new BsonDateTime(DateTime.Parse(args[0].AsString, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
                    return args[0].IsValidDateTime ? args[0] : new BsonDateTime(args[0].ToInt64());
                case "$type": return args[0] == null ? "missing" : TypeName(args[0]);
                default:
                    throw new CommandException(168, "InvalidPipelineOperator", "Unrecognized expression '" + name + "'");
            }
        }

        // $sum, $avg, $min and $max over a list of values, as in $group and in expressions.
        public static BsonValue Accumulate(string name, List<BsonValue> values)
        {
            List<BsonValue> numbers = values.Where(BsonOrder.IsNumber).ToList();
            switch (name)
            {
                case "$sum":
                    {
                        BsonValue sum = new BsonInt32(0);
                        foreach (BsonValue n in numbers) sum = BsonOrder.Arithmetic(sum, n, '+');
                        return sum;
                    }
                case "$avg":
                    {
                        if (numbers.Count == 0) return BsonNull.Value;
                        BsonValue sum = new BsonInt32(0);
                        foreach (BsonValue n in numbers) sum = BsonOrder.Arithmetic(sum, n, '+');
                        return sum.IsDecimal128 ? BsonOrder.Arithmetic(sum, numbers.Count, '/') : new BsonDouble(sum.ToDouble() / numbers.Count);
                    }
                default:
                    {
                        List<BsonValue> present = values.Where(v => !BsonOrder.IsNullOrMissing(v)).ToList();
                        if (present.Count == 0) return BsonNull.Value;
                        Comparer<BsonValue> comparer = Comparer<BsonValue>.Create(BsonOrder.Compare);
                        return name == "$min" ? present.Min(comparer) : present.Max(comparer);
                    }
            }
        }

        private static string ToText(BsonValue value)
        {
            if (value.IsString) return value.AsString;
            if (value.IsValidDateTime) return value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            if (value.IsDouble) return value.AsDouble.ToString("R", CultureInfo.InvariantCulture);
            if (value.IsObjectId) return value.AsObjectId.ToString();
            if (value.IsBoolean) return value.AsBoolean ? "true" : "false";
            if (BsonOrder.IsNumber(value)) return value.ToString();
            return value.ToJson();
        }

        private static string TypeName(BsonValue value)
        {
            switch (value.BsonType)
            {
                case BsonType.Double: return "double";
                case BsonType.String: return "string";
                case BsonType.Document: return "object";
                case BsonType.Array: return "array";
                case BsonType.Binary: return "binData";
                case BsonType.ObjectId: return "objectId";
                case BsonType.Boolean: return "bool";
                case BsonType.DateTime: return "date";
                case BsonType.Null: return "null";
                case BsonType.RegularExpression: return "regex";
                case BsonType.Int32: return "int";
                case BsonType.Timestamp: return "timestamp";
                case BsonType.Int64: return "long";
                case BsonType.Decimal128: return "decimal";
                default: return value.BsonType.ToString();
            }
        }
    }
}
