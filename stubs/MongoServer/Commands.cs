// Stand-in for a MongoDB server, written for this project's tests: the database commands (find, insert, update, aggregate, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;

namespace MongoServer
{
    public class Commands
    {
        private const int DefaultBatchSize = 101;
        private const int MaxBatchBytes = 15 * 1024 * 1024;

        private readonly Store store;
        private readonly int connectionId;

        public Commands(Store store, int connectionId)
        {
            this.store = store;
            this.connectionId = connectionId;
        }

        // MONGOSERVER_LOG=1 writes every command to standard error.
        private static readonly bool LogCommands = Environment.GetEnvironmentVariable("MONGOSERVER_LOG") == "1";

        public BsonDocument Execute(string db, BsonDocument command)
        {
            string name = command.ElementCount > 0 ? command.GetElement(0).Name : "";
            if (LogCommands)
            {
                Console.Error.WriteLine("MongoServer: " + db + " " + command.ToJson());
            }
            try
            {
                lock (store.Lock)
                {
                    return Dispatch(db, name, command);
                }
            }
            catch (CommandException e)
            {
                return Error(e.Code, e.CodeName, e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("MongoServer: " + name + " failed: " + e);
                return Error(1, "InternalError", name + " failed: " + e.Message);
            }
        }

        private static BsonDocument Error(int code, string codeName, string message)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
        }

        private static BsonDocument Ok(BsonDocument reply = null)
        {
            reply = reply ?? new BsonDocument();
            reply["ok"] = 1.0;
            return reply;
        }

        private BsonDocument Dispatch(string db, string name, BsonDocument command)
        {
            switch (name)
            {
                case "isMaster": case "ismaster": case "hello": return Hello();
                case "buildInfo": case "buildinfo":
                    // Version and build fields are fixed values here, whatever the caller, while a
                    // real server reports its own build.
                    return Ok(new BsonDocument { { "version", "6.0.0" }, { "versionArray", new BsonArray { 6, 0, 0, 0 } }, { "gitVersion", "stand-in" },
                        { "bits", 64 }, { "maxBsonObjectSize", 16777216 }, { "storageEngines", new BsonArray { "inMemory" } } });
                // dropIndexes and setFeatureCompatibilityVersion only reply ok here and change
                // nothing, so indexes recorded by createIndexes stay listed, while the server
                // drops the named indexes or changes the version.
                case "ping": case "endSessions": case "killAllSessions": case "refreshSessions": case "dropIndexes": case "setFeatureCompatibilityVersion":
                    return Ok();
                // Always replies n 0 and a null err, whatever the last write did, while the server
                // reports the outcome of the connection's last operation.
                case "getLastError": return Ok(new BsonDocument { { "n", 0 }, { "err", BsonNull.Value } });
                case "connectionStatus":
                    return Ok(new BsonDocument("authInfo", new BsonDocument { { "authenticatedUsers", new BsonArray() }, { "authenticatedUserRoles", new BsonArray() } }));
                case "listDatabases": return ListDatabases(command);
                case "listCollections": return ListCollections(db, command);
                case "create":
                    if (store.GetCollection(db, command[0].AsString, false) != null)
                        throw new CommandException(48, "NamespaceExists", "Collection " + db + "." + command[0].AsString + " already exists.");
                    store.GetCollection(db, command[0].AsString, true);
                    return Ok();
                case "drop":
                    {
                        SortedDictionary<string, Collection> collections;
                        if (!store.Databases.TryGetValue(db, out collections) || !collections.Remove(command[0].AsString))
                            throw new CommandException(26, "NamespaceNotFound", "ns not found");
                        // nIndexesWas is always 1 here, however many indexes createIndexes added,
                        // while the server reports the collection's actual index count.
                        return Ok(new BsonDocument { { "ns", db + "." + command[0].AsString }, { "nIndexesWas", 1 } });
                    }
                case "dropDatabase":
                    store.Databases.Remove(db);
                    return Ok(new BsonDocument("dropped", db));
                case "createIndexes": return CreateIndexes(db, command);
                case "listIndexes":
                    {
                        Collection collection = store.GetCollection(db, command[0].AsString, false);
                        if (collection == null) throw new CommandException(26, "NamespaceNotFound", "ns does not exist: " + db + "." + command[0].AsString);
                        return CursorReply(db + "." + command[0].AsString, collection.Indexes.ToList(), command);
                    }
                case "find": return Find(db, command);
                case "getMore": return GetMore(command);
                case "killCursors": return KillCursors(command);
                case "insert": return Insert(db, command);
                case "update": return Update(db, command);
                case "delete": return Delete(db, command);
                case "findAndModify": case "findandmodify": return FindAndModify(db, command);
                case "count": return Count(db, command);
                case "distinct": return Distinct(db, command);
                case "aggregate": return Aggregate(db, command);
                default:
                    throw new CommandException(59, "CommandNotFound", "no such command: '" + name + "'");
            }
        }

        private BsonDocument Hello()
        {
            return Ok(new BsonDocument
            {
                { "helloOk", true },
                { "ismaster", true },
                { "isWritablePrimary", true },
                { "maxBsonObjectSize", 16777216 },
                { "maxMessageSizeBytes", 48000000 },
                { "maxWriteBatchSize", 100000 },
                { "localTime", new BsonDateTime(DateTime.UtcNow) },
                { "logicalSessionTimeoutMinutes", 30 },
                { "connectionId", connectionId },
                { "minWireVersion", 0 },
                { "maxWireVersion", 17 },
                { "readOnly", false }
            });
        }

        private List<BsonDocument> Documents(string db, string collectionName)
        {
            Collection collection = store.GetCollection(db, collectionName, false);
            return collection == null ? new List<BsonDocument>() : collection.Documents;
        }

        private static BsonDocument Filter(BsonDocument command, string name)
        {
            BsonValue filter;
            return command.TryGetValue(name, out filter) && filter.IsBsonDocument ? filter.AsBsonDocument : new BsonDocument();
        }

        // Replies with a first batch, keeping the rest in a cursor for getMore.
        private BsonDocument CursorReply(string ns, List<BsonDocument> documents, BsonDocument command, bool singleBatch = false)
        {
            BsonValue cursorOptions = command.GetValue("cursor", new BsonDocument());
            int batchSize = command.Contains("batchSize") ? command["batchSize"].ToInt32()
                : cursorOptions.AsBsonDocument.GetValue("batchSize", DefaultBatchSize).ToInt32();
            List<BsonDocument> batch = TakeBatch(documents, 0, batchSize);
            long cursorId = 0;
            if (batch.Count < documents.Count && !singleBatch)
            {
                cursorId = store.AddCursor(ns, documents, batch.Count);
            }
            return Ok(new BsonDocument("cursor", new BsonDocument { { "firstBatch", new BsonArray(batch) }, { "id", cursorId }, { "ns", ns } }));
        }

        private static List<BsonDocument> TakeBatch(List<BsonDocument> documents, int start, int batchSize)
        {
            List<BsonDocument> batch = new List<BsonDocument>();
            int bytes = 0;
            for (int i = start; i < documents.Count && (batchSize <= 0 || batch.Count < batchSize); i++)
            {
                bytes += documents[i].ToBson().Length;
                if (batch.Count > 0 && bytes > MaxBatchBytes) break;
                batch.Add(documents[i]);
            }
            return batch;
        }

        private BsonDocument GetMore(BsonDocument command)
        {
            // The collection field of getMore is not checked against the cursor's namespace here,
            // while the server rejects a getMore for a cursor from another collection.
            long id = command[0].ToInt64();
            Cursor cursor;
            if (!store.Cursors.TryGetValue(id, out cursor))
            {
                throw new CommandException(43, "CursorNotFound", "cursor id " + id + " not found");
            }
            List<BsonDocument> batch = TakeBatch(cursor.Documents, cursor.Position, command.GetValue("batchSize", 0).ToInt32());
            cursor.Position += batch.Count;
            if (cursor.Position >= cursor.Documents.Count)
            {
                store.Cursors.Remove(id);
                id = 0;
            }
            return Ok(new BsonDocument("cursor", new BsonDocument { { "nextBatch", new BsonArray(batch) }, { "id", id }, { "ns", cursor.Ns } }));
        }

        private BsonDocument KillCursors(BsonDocument command)
        {
            BsonArray killed = new BsonArray();
            BsonArray notFound = new BsonArray();
            foreach (BsonValue id in command.GetValue("cursors", new BsonArray()).AsBsonArray)
            {
                (store.Cursors.Remove(id.ToInt64()) ? killed : notFound).Add(id);
            }
            return Ok(new BsonDocument
            {
                { "cursorsKilled", killed }, { "cursorsNotFound", notFound }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() }
            });
        }

        private BsonDocument Find(string db, BsonDocument command)
        {
            BsonDocument filter = Filter(command, "filter");
            IEnumerable<BsonDocument> documents = Documents(db, command[0].AsString).Where(d => QueryMatcher.Matches(d, filter));
            if (command.Contains("sort") && command["sort"].AsBsonDocument.ElementCount > 0)
            {
                documents = BsonOrder.Sort(documents, command["sort"].AsBsonDocument);
            }
            documents = documents.Skip(command.GetValue("skip", 0).ToInt32());
            int limit = command.GetValue("limit", 0).ToInt32();
            bool singleBatch = command.GetValue("singleBatch", false).ToBoolean() || limit < 0;
            if (limit != 0)
            {
                documents = documents.Take(Math.Abs(limit));
            }
            if (command.Contains("projection") && command["projection"].IsBsonDocument)
            {
                BsonDocument projection = command["projection"].AsBsonDocument;
                documents = documents.Select(d => Aggregation.Project(d, projection));
            }
            return CursorReply(db + "." + command[0].AsString, documents.ToList(), command, singleBatch);
        }

        private BsonDocument Insert(string db, BsonDocument command)
        {
            Collection collection = store.GetCollection(db, command[0].AsString, true);
            bool ordered = command.GetValue("ordered", true).ToBoolean();
            BsonArray writeErrors = new BsonArray();
            int n = 0;
            BsonArray documents = command.GetValue("documents", new BsonArray()).AsBsonArray;
            for (int i = 0; i < documents.Count; i++)
            {
                BsonDocument document = documents[i].AsBsonDocument;
                if (!document.Contains("_id"))
                {
                    document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
                }
                if (collection.Insert(document))
                {
                    n++;
                    continue;
                }
                writeErrors.Add(DuplicateKeyError(i, db, command[0].AsString, document["_id"]));
                if (ordered) break;
            }
            BsonDocument reply = new BsonDocument("n", n);
            if (writeErrors.Count > 0) reply["writeErrors"] = writeErrors;
            return Ok(reply);
        }

        private static BsonDocument DuplicateKeyError(int index, string db, string collection, BsonValue id)
        {
            return new BsonDocument
            {
                { "index", index },
                { "code", 11000 },
                { "keyPattern", new BsonDocument("_id", 1) },
                { "keyValue", new BsonDocument("_id", id) },
                { "errmsg", "E11000 duplicate key error collection: " + db + "." + collection + " index: _id_ dup key: { _id: " + id.ToJson() + " }" }
            };
        }

        private BsonDocument Update(string db, BsonDocument command)
        {
            Collection collection = store.GetCollection(db, command[0].AsString, true);
            bool ordered = command.GetValue("ordered", true).ToBoolean();
            int n = 0;
            int modified = 0;
            BsonArray upserted = new BsonArray();
            BsonArray writeErrors = new BsonArray();
            BsonArray updates = command.GetValue("updates", new BsonArray()).AsBsonArray;
            for (int i = 0; i < updates.Count; i++)
            {
                BsonDocument update = updates[i].AsBsonDocument;
                BsonDocument query = Filter(update, "q");
                try
                {
                    List<BsonDocument> matches = collection.Documents.Where(d => QueryMatcher.Matches(d, query)).ToList();
                    if (!update.GetValue("multi", false).ToBoolean())
                    {
                        matches = matches.Take(1).ToList();
                    }
                    foreach (BsonDocument document in matches)
                    {
                        BsonDocument changed = Updater.Apply(document, update["u"], query, false);
                        n++;
                        if (!changed.Equals(document))
                        {
                            collection.Replace(document, changed);
                            modified++;
                        }
                    }
                    if (matches.Count == 0 && update.GetValue("upsert", false).ToBoolean())
                    {
                        BsonDocument inserted = Upsert(db, collection, query, update["u"]);
                        upserted.Add(new BsonDocument { { "index", i }, { "_id", inserted["_id"] } });
                        n++;
                    }
                }
                catch (CommandException e)
                {
                    writeErrors.Add(WriteError(i, e));
                    if (ordered) break;
                }
            }
            BsonDocument reply = new BsonDocument { { "n", n }, { "nModified", modified } };
            if (upserted.Count > 0) reply["upserted"] = upserted;
            if (writeErrors.Count > 0) reply["writeErrors"] = writeErrors;
            return Ok(reply);
        }

        private static BsonDocument WriteError(int index, CommandException e)
        {
            return new BsonDocument { { "index", index }, { "code", e.Code }, { "codeName", e.CodeName }, { "errmsg", e.Message } };
        }

        private BsonDocument Upsert(string db, Collection collection, BsonDocument query, BsonValue update)
        {
            BsonDocument document = Updater.Apply(Updater.SeedFromQuery(query), update, query, true);
            if (!document.Contains("_id"))
            {
                document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            }
            if (!collection.Insert(document))
            {
                BsonDocument error = DuplicateKeyError(0, db, "", document["_id"]);
                throw new CommandException(11000, "DuplicateKey", error["errmsg"].AsString);
            }
            return document;
        }

        private BsonDocument Delete(string db, BsonDocument command)
        {
            Collection collection = store.GetCollection(db, command[0].AsString, false);
            int n = 0;
            foreach (BsonValue delete in command.GetValue("deletes", new BsonArray()).AsBsonArray)
            {
                if (collection == null) continue;
                BsonDocument query = Filter(delete.AsBsonDocument, "q");
                List<BsonDocument> matches = collection.Documents.Where(d => QueryMatcher.Matches(d, query)).ToList();
                if (delete.AsBsonDocument.GetValue("limit", 0).ToInt32() == 1)
                {
                    matches = matches.Take(1).ToList();
                }
                foreach (BsonDocument document in matches)
                {
                    collection.Remove(document);
                    n++;
                }
            }
            return Ok(new BsonDocument("n", n));
        }

        private BsonDocument FindAndModify(string db, BsonDocument command)
        {
            Collection collection = store.GetCollection(db, command[0].AsString, true);
            BsonDocument query = Filter(command, "query");
            IEnumerable<BsonDocument> matches = collection.Documents.Where(d => QueryMatcher.Matches(d, query));
            if (command.Contains("sort"))
            {
                matches = BsonOrder.Sort(matches, command["sort"].AsBsonDocument);
            }
            BsonDocument found = matches.FirstOrDefault();
            BsonDocument value = found;
            BsonDocument lastError = new BsonDocument("n", found == null ? 0 : 1);
            bool returnNew = command.GetValue("new", false).ToBoolean();
            if (command.GetValue("remove", false).ToBoolean())
            {
                if (found != null) collection.Remove(found);
            }
            else if (found != null)
            {
                BsonDocument changed = Updater.Apply(found, command["update"], query, false);
                collection.Replace(found, changed);
                lastError["updatedExisting"] = true;
                if (returnNew) value = changed;
            }
            else if (command.GetValue("upsert", false).ToBoolean())
            {
                BsonDocument inserted = Upsert(db, collection, query, command["update"]);
                lastError["n"] = 1;
                lastError["updatedExisting"] = false;
                lastError["upserted"] = inserted["_id"];
                if (returnNew) value = inserted;
            }
            else if (command.Contains("update"))
            {
                lastError["updatedExisting"] = false;
            }
            if (value != null && command.Contains("fields") && command["fields"].IsBsonDocument)
            {
                value = Aggregation.Project(value, command["fields"].AsBsonDocument);
            }
            return Ok(new BsonDocument { { "lastErrorObject", lastError }, { "value", (BsonValue)value ?? BsonNull.Value } });
        }

        private BsonDocument Count(string db, BsonDocument command)
        {
            BsonDocument query = Filter(command, "query");
            IEnumerable<BsonDocument> matches = Documents(db, command[0].AsString).Where(d => QueryMatcher.Matches(d, query));
            matches = matches.Skip(command.GetValue("skip", 0).ToInt32());
            int limit = command.GetValue("limit", 0).ToInt32();
            if (limit != 0) matches = matches.Take(Math.Abs(limit));
            return Ok(new BsonDocument("n", matches.Count()));
        }

        private BsonDocument Distinct(string db, BsonDocument command)
        {
            BsonDocument query = Filter(command, "query");
            string key = command["key"].AsString;
            BsonArray values = new BsonArray();
            HashSet<string> seen = new HashSet<string>();
            foreach (BsonDocument document in Documents(db, command[0].AsString).Where(d => QueryMatcher.Matches(d, query)))
            {
                foreach (BsonValue value in QueryMatcher.Values(document, key, false))
                {
                    foreach (BsonValue item in value.IsBsonArray ? value.AsBsonArray.ToList() : new List<BsonValue> { value })
                    {
                        if (seen.Add(BsonOrder.Key(item))) values.Add(item);
                    }
                }
            }
            return Ok(new BsonDocument("values", values));
        }

        private BsonDocument Aggregate(string db, BsonDocument command)
        {
            BsonValue target = command[0];
            List<BsonDocument> input = target.IsString ? Documents(db, target.AsString).ToList() : new List<BsonDocument>();
            BsonArray pipeline = command.GetValue("pipeline", new BsonArray()).AsBsonArray;
            List<BsonDocument> results = Aggregation.Run(store, db, input, pipeline);
            string ns = db + "." + (target.IsString ? target.AsString : "$cmd.aggregate");
            return CursorReply(ns, results, command);
        }

        private BsonDocument ListDatabases(BsonDocument command)
        {
            BsonArray databases = new BsonArray();
            foreach (KeyValuePair<string, SortedDictionary<string, Collection>> database in store.Databases)
            {
                // sizeOnDisk and totalSize are always 0 here, while the server reports real
                // storage sizes.
                BsonDocument entry = new BsonDocument { { "name", database.Key }, { "sizeOnDisk", 0L }, { "empty", database.Value.Count == 0 } };
                if (QueryMatcher.Matches(entry, Filter(command, "filter"))) databases.Add(entry);
            }
            return Ok(new BsonDocument { { "databases", databases }, { "totalSize", 0L } });
        }

        private BsonDocument ListCollections(string db, BsonDocument command)
        {
            List<BsonDocument> collections = new List<BsonDocument>();
            SortedDictionary<string, Collection> all;
            if (store.Databases.TryGetValue(db, out all))
            {
                foreach (string name in all.Keys)
                {
                    BsonDocument entry = new BsonDocument
                    {
                        { "name", name }, { "type", "collection" }, { "options", new BsonDocument() },
                        { "info", new BsonDocument("readOnly", false) }, { "idIndex", all[name].Indexes[0] }
                    };
                    if (QueryMatcher.Matches(entry, Filter(command, "filter"))) collections.Add(entry);
                }
            }
            return CursorReply(db + ".$cmd.listCollections", collections, command);
        }

        private BsonDocument CreateIndexes(string db, BsonDocument command)
        {
            Collection collection = store.GetCollection(db, command[0].AsString, false);
            bool created = collection == null;
            collection = collection ?? store.GetCollection(db, command[0].AsString, true);
            int before = collection.Indexes.Count;
            foreach (BsonValue index in command.GetValue("indexes", new BsonArray()).AsBsonArray)
            {
                // A request whose name matches an existing index is skipped here even if its key
                // or options differ, while the server answers such a conflict with an error.
                if (!collection.Indexes.Any(i => i["name"] == index["name"]))
                {
                    BsonDocument spec = new BsonDocument("v", 2);
                    spec.Merge(index.AsBsonDocument, true);
                    collection.Indexes.Add(spec);
                }
            }
            return Ok(new BsonDocument
            {
                { "createdCollectionAutomatically", created }, { "numIndexesBefore", before }, { "numIndexesAfter", collection.Indexes.Count }
            });
        }
    }
}
