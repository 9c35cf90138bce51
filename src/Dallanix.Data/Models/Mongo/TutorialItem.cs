/*
 * Records whether a user has seen one named tutorial, and when.
 */
using System;

namespace Dallanix.Data.Models.Mongo
{
    public class TutorialItem
    {
        public string Name { get; set; }
        public bool Seen { get; set; }
        public DateTime SeenOn { get; set; }
    }
}
