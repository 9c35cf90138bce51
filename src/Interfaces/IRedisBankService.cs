/*
 * A cache whose members take no key: store an object, read it as a string, remove it.
 */
using Dallanix.Logic.Models;
using Newtonsoft.Json;

namespace Dallanix.Logic.Interfaces
{
    public interface IRedisBankService
    {
        void SetHashData(object data);
        string GetValue();
        void Remove();
    }
}
