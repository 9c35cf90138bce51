// Stand-in for a MongoDB server, written for this project's tests: the in-memory databases, collections and cursors.
using System;
using System.Collections.Generic;
using MongoDB.Bson;

namespace MongoServer
{
    public class Store
    {
        public readonly object Lock = new object();
        public readonly SortedDictionary<string, SortedDictionary<string, Collection>> Databases =
            new SortedDictionary<string, SortedDictionary<string, Collection>>(StringComparer.Ordinal);
        public readonly Dictionary<long, Cursor> Cursors = new Dictionary<long, Cursor>();
        /// <summary>
        /// Cursor ids count up from 1001 in this stub, whereas a real server hands out random
        /// 64-bit ids.
        /// </summary>
        private long nextCursorId = 1000;

        public Collection GetCollection(string db, string name, bool create)
        {
            SortedDictionary<string, Collection> collections;
            if (!Databases.TryGetValue(db, out collections))
            {
                if (!create)
                {
                    return null;
                }
                collections = new SortedDictionary<string, Collection>(StringComparer.Ordinal);
                Databases[db] = collections;
            }
            Collection collection;
            if (!collections.TryGetValue(name, out collection) && create)
            {
                collection = new Collection();
                collections[name] = collection;
            }
            return collection;
        }

        public long AddCursor(string ns, List<BsonDocument> documents, int position)
        {
            Cursor cursor = new Cursor();
            cursor.Id = ++nextCursorId;
            cursor.Ns = ns;
            cursor.Documents = documents;
            cursor.Position = position;
            Cursors[cursor.Id] = cursor;
            return cursor.Id;
        }
    }

    public class Collection
    {
        public readonly List<BsonDocument> Documents = new List<BsonDocument>();
        public readonly HashSet<string> Ids = new HashSet<string>();
        public readonly List<BsonDocument> Indexes = new List<BsonDocument>
        {
            new BsonDocument { { "v", 2 }, { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } }
        };

        // Adds a document; false when its _id is already taken.
        public bool Insert(BsonDocument document)
        {
            if (!Ids.Add(BsonOrder.Key(document["_id"])))
            {
                return false;
            }
            Documents.Add(document);
            return true;
        }

        public void Remove(BsonDocument document)
        {
            Documents.RemoveAt(Documents.FindIndex(d => ReferenceEquals(d, document)));
            Ids.Remove(BsonOrder.Key(document["_id"]));
        }

        // Stored documents are never changed in place: an update swaps in a new document.
        public void Replace(BsonDocument oldDocument, BsonDocument newDocument)
        {
            Documents[Documents.FindIndex(d => ReferenceEquals(d, oldDocument))] = newDocument;
        }
    }

    public class Cursor
    {
        public long Id;
        public string Ns;
        public List<BsonDocument> Documents;
        public int Position;
    }

    public class CommandException : Exception
    {
        public readonly int Code;
        public readonly string CodeName;

        public CommandException(int code, string codeName, string message) : base(message)
        {
            Code = code;
            CodeName = codeName;
        }

        public static CommandException BadValue(string message)
        {
            return new CommandException(2, "BadValue", message);
        }
    }
}
