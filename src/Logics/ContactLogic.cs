/*
 * Declares an empty logic class whose only member is a parameterless constructor that does
 * nothing.
 */
using System.Transactions;
using Dallanix.CurrentProfile;
using Dallanix.Data;
using Dallanix.Data.Exceptions;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Linq.Expressions;
using Dallanix.Logic.Helpers;
using Dallanix.WebSocket;

namespace Dallanix.Logic.Logics
{
    public class ContactLogic
    {
        public ContactLogic(){}
    }
}
