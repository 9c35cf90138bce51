/*
 * Rule holds a dotted member path, a comparison operator and a value kept as text.
 * RuleEngine.CompileRule turns each Rule into a compiled predicate over T. It walks the path,
 * converts the text to that member's type and joins the two with the operator.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Dallanix.Logic.GeneralLedger
{
    public class Rule
    {
        public string ComparisonPredicate
        {
            get;
            set;
        }

        public ExpressionType ComparisonOperator
        {
            get;
            set;
        }

        public string ComparisonValue
        {
            get;
            set;
        }

        public Rule(string comparisonPredicate, ExpressionType comparisonOperator, string comparisonValue)
        {
            ComparisonPredicate = comparisonPredicate;
            ComparisonOperator = comparisonOperator;
            ComparisonValue = comparisonValue;
        }
    }

    public class RuleEngine
    {
        public RuleEngine()
        {
        }

        /// <summary>
        /// Returns one compiled delegate per rule, in list order, and compiles every rule again on
        /// each call. Callers combine the delegates with All, so an empty list passes any object.
        /// </summary>
        public static List<Func<T, bool>> CompileRule<T>(List<Rule> rules)
        {
            List<Func<T, bool>> compiledRules = new List<Func<T, bool>>();
            rules.ForEach(rule =>
            {
                ConstantExpression _right;
                ParameterExpression _pe = Expression.Parameter(typeof(T), "x");

                Expression _left = _pe;
                // The path is walked one member at a time. For example, "Current.Status" becomes
                // x.Current.Status, so every segment must be a property or field of the type
                // before it.
                foreach (string property in rule.ComparisonPredicate.Split('.'))
                {
                    _left = Expression.PropertyOrField(_left, property);
                }
                Type realProeprtyType = _left.Type;
                // Enum members take their value as the integer text of the enum constant, such as
                // ((int)InvoiceStatus.Paid).ToString(). That text is parsed with int.Parse and
                // then turned into the enum.
                if (realProeprtyType.IsEnum)
                {
                    _right = Expression.Constant(Enum.ToObject(realProeprtyType, int.Parse(rule.ComparisonValue)));
                }
                else
                {
                    // Any other member type is converted from the text by Convert.ChangeType, so
                    // "False" becomes the bool false.
                    _right = Expression.Constant(Convert.ChangeType(rule.ComparisonValue, realProeprtyType));
                }
                
                // MakeBinary needs both sides to have the same type, which is why the constant was
                // converted to the member's own type.
                BinaryExpression _be = Expression.MakeBinary(rule.ComparisonOperator, _left, _right);
                compiledRules.Add(Expression.Lambda<Func<T, bool>>(_be, _pe).Compile());
            });

            return compiledRules;
        }
    }

}
