// Stand-in for a MongoDB server, written for this project's tests: update operators, replacements and upserts.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    public static class Updater
    {
        // Returns an updated copy of the document; the original is left as it was.
        public static BsonDocument Apply(BsonDocument original, BsonValue update, BsonDocument query, bool isInsert)
        {
            BsonDocument result;
            if (update.IsBsonArray)
            {
                result = Aggregation.Run(null, null, new List<BsonDocument> { original }, update.AsBsonArray)[0];
            }
            else if (!QueryMatcher.IsOperatorDocument(update))
            {
                result = new BsonDocument();
                BsonValue id;
                if (original.TryGetValue("_id", out id)) result["_id"] = id;
                foreach (BsonElement element in update.AsBsonDocument)
                {
                    result[element.Name] = element.Value.DeepClone();
                }
            }
            else
            {
                result = (BsonDocument)original.DeepClone();
                // Operators run in order, each seeing the previous one's result, so {$set: {a: 1},
                // $inc: {a: 1}} gives a = 2 here; a real server rejects updates whose paths
                // overlap with a conflict error.
                foreach (BsonElement op in update.AsBsonDocument)
                {
                    foreach (BsonElement field in op.Value.AsBsonDocument)
                    {
                        foreach (string path in ResolvePositional(result, field.Name, query))
                        {
                            ApplyOperator(result, op.Name, path, field.Value, isInsert);
                        }
                    }
                }
            }
            if (original.Contains("_id") && (!result.Contains("_id") || BsonOrder.Compare(original["_id"], result["_id"]) != 0))
            {
                throw new CommandException(66, "ImmutableField", "Performing an update on the path '_id' would modify the immutable field '_id'");
            }
            return result;
        }

        // The document an upsert starts from: the equality conditions of the query.
        public static BsonDocument SeedFromQuery(BsonDocument query)
        {
            BsonDocument seed = new BsonDocument();
            AddEqualities(seed, query);
            return seed;
        }

        private static void AddEqualities(BsonDocument seed, BsonDocument query)
        {
            foreach (BsonElement element in query)
            {
                if (element.Name == "$and")
                {
                    foreach (BsonValue part in element.Value.AsBsonArray) AddEqualities(seed, part.AsBsonDocument);
                }
                else if (!element.Name.StartsWith("$") && !QueryMatcher.IsOperatorDocument(element.Value))
                {
                    BsonOrder.SetPath(seed, element.Name, element.Value.DeepClone());
                }
                else if (!element.Name.StartsWith("$") && element.Value.AsBsonDocument.Contains("$eq"))
                {
                    BsonOrder.SetPath(seed, element.Name, element.Value["$eq"].DeepClone());
                }
            }
        }

        // Turns "a.$.b" (first element matched by the query) and "a.$[].b" (every element) into concrete paths.
        private static List<string> ResolvePositional(BsonDocument document, string path, BsonDocument query)
        {
            string[] parts = path.Split('.');
            int k = Array.FindIndex(parts, p => p == "$" || p.StartsWith("$["));
            if (k < 0)
            {
                return new List<string> { path };
            }
            string prefix = string.Join(".", parts.Take(k));
            string rest = k + 1 < parts.Length ? "." + string.Join(".", parts.Skip(k + 1)) : "";
            BsonValue array = BsonOrder.GetExact(document, prefix);
            if (array == null || !array.IsBsonArray)
            {
                throw CommandException.BadValue("The positional operator did not find the match needed from the query.");
            }
            List<int> indexes = Enumerable.Range(0, array.AsBsonArray.Count).ToList();
            if (parts[k] == "$")
            {
                // Only top-level query fields on the array path or below it pick the element. A
                // condition nested inside $and or $or is not seen, so such a query ends in the
                // error below, where a real server uses the element its match stopped at.
                BsonDocument conditions = new BsonDocument(query.Elements.Where(e => e.Name == prefix || e.Name.StartsWith(prefix + ".")));
                indexes = indexes.Where(i =>
                {
                    BsonDocument probe = new BsonDocument();
                    BsonOrder.SetPath(probe, prefix, new BsonArray { array[i] });
                    return conditions.ElementCount > 0 && QueryMatcher.Matches(probe, conditions);
                }).Take(1).ToList();
                if (indexes.Count == 0)
                {
                    throw CommandException.BadValue("The positional operator did not find the match needed from the query.");
                }
            }
            else if (parts[k] != "$[]")
            {
                throw CommandException.BadValue("arrayFilters are not supported by this stand-in");
            }
            return indexes.SelectMany(i => ResolvePositional(document, prefix + "." + i + rest, query)).ToList();
        }

        private static void ApplyOperator(BsonDocument document, string op, string path, BsonValue value, bool isInsert)
        {
            BsonValue current = BsonOrder.GetExact(document, path);
            switch (op)
            {
                case "$set":
                    BsonOrder.SetPath(document, path, value.DeepClone());
                    break;
                case "$setOnInsert":
                    if (isInsert) BsonOrder.SetPath(document, path, value.DeepClone());
                    break;
                case "$unset":
                    BsonOrder.RemovePath(document, path.Split('.'), 0);
                    break;
                case "$inc":
                    // When the field is missing the argument is stored unchecked, so a non-numeric
                    // $inc value is written as it is; a real server rejects it with a TypeMismatch
                    // error.
                    BsonOrder.SetPath(document, path, current == null ? value : BsonOrder.Arithmetic(current, value, '+'));
                    break;
                case "$mul":
                    BsonOrder.SetPath(document, path, BsonOrder.Arithmetic(current ?? new BsonInt32(0), value, '*'));
                    break;
                case "$min":
                    if (current == null || BsonOrder.Compare(value, current) < 0) BsonOrder.SetPath(document, path, value);
                    break;
                case "$max":
                    if (current == null || BsonOrder.Compare(value, current) > 0) BsonOrder.SetPath(document, path, value);
                    break;
                case "$rename":
                    if (current != null)
                    {
                        BsonOrder.RemovePath(document, path.Split('.'), 0);
                        BsonOrder.SetPath(document, value.AsString, current);
                    }
                    break;
                case "$currentDate":
                    bool timestamp = value.IsBsonDocument && value["$type"].AsString == "timestamp";
                    BsonOrder.SetPath(document, path, timestamp
                        ? (BsonValue)new BsonTimestamp((int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 1)
                        : new BsonDateTime(DateTime.UtcNow));
                    break;
                case "$push":
                case "$addToSet":
                    {
                        BsonArray array = ArrayAt(document, path, current);
                        bool each = value.IsBsonDocument && value.AsBsonDocument.Contains("$each");
                        List<BsonValue> items = each ? value["$each"].AsBsonArray.Select(v => v.DeepClone()).ToList() : new List<BsonValue> { value.DeepClone() };
                        if (op == "$addToSet")
                        {
                            foreach (BsonValue item in items)
                            {
                                if (!array.Any(v => BsonOrder.Compare(v, item) == 0)) array.Add(item);
                            }
                            break;
                        }
                        int position = each && value.AsBsonDocument.Contains("$position") ? value["$position"].ToInt32() : array.Count;
                        if (position < 0) position = Math.Max(0, array.Count + position);
                        position = Math.Min(position, array.Count);
                        for (int i = 0; i < items.Count; i++) array.Insert(position + i, items[i]);
                        if (each && value.AsBsonDocument.Contains("$sort"))
                        {
                            BsonValue sort = value["$sort"];
                            List<BsonValue> sorted = sort.IsBsonDocument
                                ? BsonOrder.Sort(array.Select(v => v.AsBsonDocument), sort.AsBsonDocument).Cast<BsonValue>().ToList()
                                : array.OrderBy(v => v, Comparer<BsonValue>.Create((x, y) => BsonOrder.Compare(x, y) * sort.ToInt32())).ToList();
                            array.Clear();
                            array.AddRange(sorted);
                        }
                        if (each && value.AsBsonDocument.Contains("$slice"))
                        {
                            int slice = value["$slice"].ToInt32();
                            List<BsonValue> kept = slice >= 0 ? array.Take(slice).ToList() : array.Skip(Math.Max(0, array.Count + slice)).ToList();
                            array.Clear();
                            array.AddRange(kept);
                        }
                        break;
                    }
                case "$pop":
                    {
                        BsonArray array = ArrayAt(document, path, current);
                        if (array.Count > 0) array.RemoveAt(value.ToInt32() < 0 ? 0 : array.Count - 1);
                        break;
                    }
                case "$pull":
                case "$pullAll":
                    {
                        if (current == null) break;
                        BsonArray array = ArrayAt(document, path, current);
                        List<BsonValue> kept = array.Where(item => op == "$pull"
                            ? !PullMatches(item, value)
                            : !value.AsBsonArray.Any(v => BsonOrder.Compare(v, item) == 0)).ToList();
                        array.Clear();
                        array.AddRange(kept);
                        break;
                    }
                default:
                    throw new CommandException(9, "FailedToParse", "Unknown modifier: " + op);
            }
        }

        private static BsonArray ArrayAt(BsonDocument document, string path, BsonValue current)
        {
            if (current == null)
            {
                current = new BsonArray();
                BsonOrder.SetPath(document, path, current);
            }
            if (!current.IsBsonArray)
            {
                throw new CommandException(2, "BadValue", "The field '" + path + "' must be an array but is of type " + current.BsonType);
            }
            return current.AsBsonArray;
        }

        private static bool PullMatches(BsonValue item, BsonValue condition)
        {
            if (QueryMatcher.IsOperatorDocument(condition))
            {
                return QueryMatcher.Matches(new BsonDocument("v", item), new BsonDocument("v", condition));
            }
            if (condition.IsBsonDocument && item.IsBsonDocument)
            {
                return QueryMatcher.Matches(item.AsBsonDocument, condition.AsBsonDocument);
            }
            return BsonOrder.Compare(item, condition) == 0;
        }
    }
}
