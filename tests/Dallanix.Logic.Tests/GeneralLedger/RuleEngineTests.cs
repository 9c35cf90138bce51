/*
 * Compiles Rule objects into one predicate each, in list order, and runs them on nested Document
 * values: one compares the Status enum with integer text, the other follows the dotted path
 * Line.Amount. An enum rule written as a member name throws FormatException while compiling.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Dallanix.Logic.GeneralLedger;
using Xunit;

namespace Dallanix.Logic.Tests.GeneralLedger
{
    public class RuleEngineTests
    {
        public enum Status { Draft = 1, Paid = 2 }

        public class Line { public decimal Amount { get; set; } }

        public class Document
        {
            public Status Status { get; set; }
            public Line Line { get; set; }
        }

        [Fact]
        public void CompiledRulesReadDottedPathsAndEnumValues()
        {
            var rules = RuleEngine.CompileRule<Document>(new List<Rule>
            {
                new Rule("Status", ExpressionType.Equal, "2"),
                new Rule("Line.Amount", ExpressionType.GreaterThan, "100"),
            });
            var paidLarge = new Document { Status = Status.Paid, Line = new Line { Amount = 150m } };
            // Amount 100 equals the bound, so the strict GreaterThan rule is false for it.
            var draftSmall = new Document { Status = Status.Draft, Line = new Line { Amount = 100m } };

            Assert.True(rules[0](paidLarge));
            Assert.True(rules[1](paidLarge));
            Assert.False(rules[0](draftSmall));
            Assert.False(rules[1](draftSmall));
        }

        [Fact]
        public void AnEnumRuleNeedsIntegerText()
        {
            Assert.Throws<System.FormatException>(() =>
                RuleEngine.CompileRule<Document>(new List<Rule> { new Rule("Status", ExpressionType.Equal, "Paid") }));
        }
    }
}
