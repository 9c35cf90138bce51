// Stand-in for a MongoDB server, written for this project's tests: aggregation pipeline stages and projections.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    public static class Aggregation
    {
        // Runs a pipeline over documents; store and db are needed only by $lookup.
        public static List<BsonDocument> Run(Store store, string db, List<BsonDocument> documents, BsonArray pipeline)
        {
            foreach (BsonValue stageValue in pipeline)
            {
                BsonElement stage = stageValue.AsBsonDocument.GetElement(0);
                BsonValue spec = stage.Value;
                switch (stage.Name)
                {
                    case "$match":
                        documents = documents.Where(d => QueryMatcher.Matches(d, spec.AsBsonDocument)).ToList();
                        break;
                    case "$sort":
                        documents = BsonOrder.Sort(documents, spec.AsBsonDocument);
                        break;
                    case "$skip":
                        // A negative $skip skips nothing and a $limit of 0 returns no documents
                        // here; MongoDB rejects both values with an error.
                        documents = documents.Skip(spec.ToInt32()).ToList();
                        break;
                    case "$limit":
                        documents = documents.Take(spec.ToInt32()).ToList();
                        break;
                    case "$project":
                        // With an empty spec Project returns every document unchanged, whereas
                        // MongoDB rejects a $project that names no field.
                        documents = documents.Select(d => Project(d, spec.AsBsonDocument)).ToList();
                        break;
                    case "$addFields":
                    case "$set":
                        documents = documents.Select(d => AddFields(d, spec.AsBsonDocument)).ToList();
                        break;
                    case "$unset":
                        {
                            BsonArray fields = spec.IsBsonArray ? spec.AsBsonArray : new BsonArray { spec };
                            documents = documents.Select(d => Project(d, new BsonDocument(fields.Select(f => new BsonElement(f.AsString, 0))))).ToList();
                            break;
                        }
                    case "$replaceRoot":
                    case "$replaceWith":
                        documents = documents.Select(d =>
                        {
                            BsonValue root = Expressions.Evaluate(stage.Name == "$replaceRoot" ? spec["newRoot"] : spec, d);
                            if (root == null || !root.IsBsonDocument) throw CommandException.BadValue("'newRoot' expression must evaluate to an object");
                            return root.AsBsonDocument;
                        }).ToList();
                        break;
                    case "$group":
                        documents = Group(documents, spec.AsBsonDocument);
                        break;
                    case "$unwind":
                        documents = Unwind(documents, spec);
                        break;
                    case "$count":
                        documents = documents.Count == 0 ? new List<BsonDocument>() : new List<BsonDocument> { new BsonDocument(spec.AsString, documents.Count) };
                        break;
                    case "$sortByCount":
                        documents = Run(store, db, documents, new BsonArray
                        {
                            new BsonDocument("$group", new BsonDocument { { "_id", spec }, { "count", new BsonDocument("$sum", 1) } }),
                            new BsonDocument("$sort", new BsonDocument("count", -1))
                        });
                        break;
                    case "$lookup":
                        documents = Lookup(store, db, documents, spec.AsBsonDocument);
                        break;
                    case "$facet":
                        {
                            BsonDocument result = new BsonDocument();
                            foreach (BsonElement facet in spec.AsBsonDocument)
                            {
                                // Each facet runs on the same input with no check of its stages,
                                // so a nested $facet runs here, which MongoDB does not allow
                                // inside $facet.
                                result[facet.Name] = new BsonArray(Run(store, db, documents, facet.Value.AsBsonArray));
                            }
                            documents = new List<BsonDocument> { result };
                            break;
                        }
                    // Stages that MongoDB does have but that are not listed here, such as $bucket,
                    // $sample or $out, also end here with the unrecognized-stage error, which
                    // MongoDB gives only for names it does not know.
                    default:
                        throw new CommandException(40324, "Location40324", "Unrecognized pipeline stage name: '" + stage.Name + "'");
                }
            }
            return documents;
        }

        // Projection for find and $project: inclusion (1/true and computed fields) or exclusion (0/false).
        public static BsonDocument Project(BsonDocument document, BsonDocument spec)
        {
            List<BsonElement> fields = new List<BsonElement>();
            Flatten(spec, "", fields);
            bool includeId = !fields.Any(f => f.Name == "_id" && IsFlag(f.Value) && !BsonOrder.IsTrue(f.Value));
            fields.RemoveAll(f => f.Name == "_id" && IsFlag(f.Value));
            bool exclusion = fields.Count == 0 ? !includeId || spec.ElementCount == 0 : fields.All(f => IsFlag(f.Value) && !BsonOrder.IsTrue(f.Value));
            if (exclusion)
            {
                BsonDocument copy = (BsonDocument)document.DeepClone();
                foreach (BsonElement field in fields) BsonOrder.RemovePath(copy, field.Name.Split('.'), 0);
                if (!includeId) copy.Remove("_id");
                return copy;
            }
            BsonDocument result = new BsonDocument();
            if (includeId && document.Contains("_id")) result["_id"] = document["_id"];
            foreach (BsonElement field in fields)
            {
                if (IsFlag(field.Value))
                {
                    if (!BsonOrder.IsTrue(field.Value)) throw new CommandException(31254, "Location31254", "Cannot do exclusion on field " + field.Name + " in inclusion projection");
                    CopyPath(document, result, field.Name.Split('.'), 0);
                }
                else
                {
                    BsonValue value = Expressions.Evaluate(field.Value, document);
                    if (value != null) BsonOrder.SetPath(result, field.Name, value);
                }
            }
            return result;
        }

        private static bool IsFlag(BsonValue value)
        {
            return value.IsBoolean || BsonOrder.IsNumber(value);
        }

        // {a: {b: 1}} becomes a.b: 1; documents of operators stay whole as expressions.
        private static void Flatten(BsonDocument spec, string prefix, List<BsonElement> fields)
        {
            foreach (BsonElement element in spec)
            {
                if (element.Value.IsBsonDocument && element.Value.AsBsonDocument.ElementCount > 0 && !QueryMatcher.IsOperatorDocument(element.Value))
                {
                    Flatten(element.Value.AsBsonDocument, prefix + element.Name + ".", fields);
                }
                else
                {
                    fields.Add(new BsonElement(prefix + element.Name, element.Value));
                }
            }
        }

        private static void CopyPath(BsonDocument source, BsonDocument target, string[] parts, int index)
        {
            BsonValue value;
            if (!source.TryGetValue(parts[index], out value)) return;
            if (index == parts.Length - 1)
            {
                target[parts[index]] = value;
            }
            else if (value.IsBsonDocument)
            {
                BsonDocument child = target.Contains(parts[index]) && target[parts[index]].IsBsonDocument ? target[parts[index]].AsBsonDocument : new BsonDocument();
                CopyPath(value.AsBsonDocument, child, parts, index + 1);
                target[parts[index]] = child;
            }
            else if (value.IsBsonArray)
            {
                // Elements that are documents keep only the projected field; other elements are dropped.
                List<BsonValue> items = value.AsBsonArray.Where(v => v.IsBsonDocument).ToList();
                BsonArray existing = target.Contains(parts[index]) && target[parts[index]].IsBsonArray ? target[parts[index]].AsBsonArray : null;
                BsonArray projected = new BsonArray();
                for (int i = 0; i < items.Count; i++)
                {
                    BsonDocument child = existing != null && i < existing.Count ? existing[i].AsBsonDocument : new BsonDocument();
                    CopyPath(items[i].AsBsonDocument, child, parts, index + 1);
                    projected.Add(child);
                }
                target[parts[index]] = projected;
            }
        }

        private static BsonDocument AddFields(BsonDocument document, BsonDocument spec)
        {
            BsonDocument result = (BsonDocument)document.DeepClone();
            List<BsonElement> fields = new List<BsonElement>();
            Flatten(spec, "", fields);
            foreach (BsonElement field in fields)
            {
                BsonValue value = Expressions.Evaluate(field.Value, document);
                if (value == null) BsonOrder.RemovePath(result, field.Name.Split('.'), 0);
                else BsonOrder.SetPath(result, field.Name, value);
            }
            return result;
        }

        private class GroupState
        {
            public BsonValue Id;
            public Dictionary<string, List<BsonValue>> Values = new Dictionary<string, List<BsonValue>>();
        }

        private static List<BsonDocument> Group(List<BsonDocument> documents, BsonDocument spec)
        {
            List<GroupState> groups = new List<GroupState>();
            Dictionary<string, GroupState> byKey = new Dictionary<string, GroupState>();
            List<BsonElement> accumulators = spec.Elements.Where(e => e.Name != "_id").ToList();
            foreach (BsonDocument document in documents)
            {
                // A $group spec without _id puts every document in one group keyed null; MongoDB
                // instead fails, as it requires _id in $group.
                BsonValue id = Expressions.Evaluate(spec.GetValue("_id", BsonNull.Value), document) ?? BsonNull.Value;
                string key = BsonOrder.Key(id);
                GroupState group;
                if (!byKey.TryGetValue(key, out group))
                {
                    group = new GroupState { Id = id };
                    foreach (BsonElement accumulator in accumulators) group.Values[accumulator.Name] = new List<BsonValue>();
                    byKey[key] = group;
                    groups.Add(group);
                }
                foreach (BsonElement accumulator in accumulators)
                {
                    BsonElement op = accumulator.Value.AsBsonDocument.GetElement(0);
                    group.Values[accumulator.Name].Add(op.Name == "$count" ? 1 : Expressions.Evaluate(op.Value, document));
                }
            }
            List<BsonDocument> results = new List<BsonDocument>();
            foreach (GroupState group in groups)
            {
                BsonDocument result = new BsonDocument("_id", group.Id);
                foreach (BsonElement accumulator in accumulators)
                {
                    string op = accumulator.Value.AsBsonDocument.GetElement(0).Name;
                    List<BsonValue> values = group.Values[accumulator.Name];
                    List<BsonValue> present = values.Where(v => v != null).ToList();
                    switch (op)
                    {
                        case "$sum": case "$count": case "$avg": case "$min": case "$max":
                            result[accumulator.Name] = Expressions.Accumulate(op == "$count" ? "$sum" : op, present);
                            break;
                        case "$first": result[accumulator.Name] = values.Count > 0 ? values[0] ?? BsonNull.Value : BsonNull.Value; break;
                        case "$last": result[accumulator.Name] = values.Count > 0 ? values[values.Count - 1] ?? BsonNull.Value : BsonNull.Value; break;
                        case "$push": result[accumulator.Name] = new BsonArray(present); break;
                        case "$addToSet":
                            result[accumulator.Name] = new BsonArray(present.GroupBy(BsonOrder.Key).Select(g => g.First()));
                            break;
                        case "$mergeObjects":
                            {
                                BsonDocument merged = new BsonDocument();
                                // Values that are not documents are skipped here; MongoDB ignores
                                // only null or missing inputs and fails on any other non-object
                                // input.
                                foreach (BsonValue value in present.Where(v => v.IsBsonDocument)) merged.Merge(value.AsBsonDocument, true);
                                result[accumulator.Name] = merged;
                                break;
                            }
                        default:
                            throw new CommandException(15952, "Location15952", "unknown group operator '" + op + "'");
                    }
                }
                results.Add(result);
            }
            return results;
        }

        private static List<BsonDocument> Unwind(List<BsonDocument> documents, BsonValue spec)
        {
            // The first character is dropped without checking that it is '$'; MongoDB rejects an
            // $unwind path that lacks the '$' prefix.
            string path = (spec.IsString ? spec.AsString : spec["path"].AsString).Substring(1);
            bool preserve = spec.IsBsonDocument && spec.AsBsonDocument.GetValue("preserveNullAndEmptyArrays", false).ToBoolean();
            string indexField = spec.IsBsonDocument && spec.AsBsonDocument.Contains("includeArrayIndex") ? spec["includeArrayIndex"].AsString : null;
            List<BsonDocument> results = new List<BsonDocument>();
            foreach (BsonDocument document in documents)
            {
                BsonValue value = BsonOrder.GetExact(document, path);
                if (value != null && value.IsBsonArray && value.AsBsonArray.Count > 0)
                {
                    BsonArray array = value.AsBsonArray;
                    for (int i = 0; i < array.Count; i++)
                    {
                        BsonDocument copy = (BsonDocument)document.DeepClone();
                        BsonOrder.SetPath(copy, path, array[i]);
                        if (indexField != null) copy[indexField] = (long)i;
                        results.Add(copy);
                    }
                }
                else if (value != null && !value.IsBsonNull && !value.IsBsonArray)
                {
                    BsonDocument copy = (BsonDocument)document.DeepClone();
                    if (indexField != null) copy[indexField] = BsonNull.Value;
                    results.Add(copy);
                }
                else if (preserve)
                {
                    BsonDocument copy = (BsonDocument)document.DeepClone();
                    if (value != null && value.IsBsonArray) BsonOrder.RemovePath(copy, path.Split('.'), 0);
                    if (indexField != null) copy[indexField] = BsonNull.Value;
                    results.Add(copy);
                }
            }
            return results;
        }

        private static List<BsonDocument> Lookup(Store store, string db, List<BsonDocument> documents, BsonDocument spec)
        {
            Collection foreign = store == null ? null : store.GetCollection(db, spec["from"].AsString, false);
            List<BsonDocument> foreignDocuments = foreign == null ? new List<BsonDocument>() : foreign.Documents.ToList();
            string asField = spec["as"].AsString;
            List<BsonDocument> results = new List<BsonDocument>();
            foreach (BsonDocument document in documents)
            {
                // A spec with neither localField nor pipeline joins every foreign document to each
                // input; MongoDB requires one of them and fails otherwise.
                List<BsonDocument> matches = foreignDocuments;
                if (spec.Contains("localField"))
                {
                    List<BsonValue> locals = QueryMatcher.Values(document, spec["localField"].AsString, true);
                    if (locals.Count == 0) locals.Add(BsonNull.Value);
                    BsonDocument query = new BsonDocument(spec["foreignField"].AsString, new BsonDocument("$in", new BsonArray(locals)));
                    matches = matches.Where(f => QueryMatcher.Matches(f, query)).ToList();
                }
                if (spec.Contains("pipeline"))
                {
                    if (spec.Contains("let")) throw CommandException.BadValue("$lookup with 'let' is not supported by this stand-in");
                    matches = Run(store, db, matches, spec["pipeline"].AsBsonArray);
                }
                BsonDocument copy = (BsonDocument)document.DeepClone();
                BsonOrder.SetPath(copy, asField, new BsonArray(matches));
                results.Add(copy);
            }
            return results;
        }
    }
}
