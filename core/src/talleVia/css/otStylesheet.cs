/*
 * Collects CSS rules in the order they were added and also indexes them by selector for lookup.
 * AddRule appends each rule to the ordered list, then puts it in the selector dictionary,
 * replacing any earlier rule with the same selector there. ToOTString prints from the ordered
 * list, and GetRuleWithSelector reads from the dictionary.
 */
using core.talleVia.types;
using core.talleVia.util;
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.logging;

namespace core.talleVia.css
{
    internal class otStylesheet : otObject, IStylesheet
    {
        void IStylesheet.AddRule(ICSSRule rule)
        {
            // The interface hands in an ICSSRule, and this cast requires it to be an otCSSRule.
            AddRule((otCSSRule)rule);
        }

        public otStylesheet()
        {
            mRules = new otMutableArray<otObject>();
            mRuleDict = new otDictionary();
        }

        public virtual void AddRule(otCSSRule rule)
        {

            // The rule goes into the ordered list whatever is in the dictionary, so the list holds
            // every rule added, including those whose selector was used before.
            mRules.Append(rule);

            otObject obj = mRuleDict.GetValueForKey(rule.GetSelector());
            if (obj != null)
            {
                otCSSRule existingRule = obj as otCSSRule;
                // A warning is logged only when the rule being displaced has at least one
                // property. Replacing an empty rule with the same selector gives no log.
                if (existingRule.GetNumberOfProperties() > 0)
                {
                    otLogger.Instance().LogWarning(otStringExtensions.PrintF("Replacing CSS rule: %@", existingRule.ToOTString().ToPlatformString()));
                    otLogger.Instance().LogWarning(otStringExtensions.PrintF("With rule: %@", rule.ToOTString().ToPlatformString()));
                }

                mRuleDict.RemoveValueForKey(existingRule.GetSelector());
            }

            // After this step the dictionary maps the selector to the newest rule. For example,
            // adding two rules for "p" leaves the second one returned by GetRuleWithSelector("p").
            mRuleDict.SetValueForKey(rule.GetSelector(), rule);
        }

        public override otString ToOTString()
        {
            otMutableString str = otMutableString.CreateMutableString();

            int count = mRules.Length();

            for (int i = 0; i < count; i++)
            {
                // Rules are printed in insertion order, each followed by a blank line.
                otString rule = (mRules.GetAt(i) as otCSSRule).ToOTString();
                str.Append((string)rule, -1);
                str.Append("\n\n", -1);
            }

            otString ret = str.ToOTString();

            str = null;

            return ret;
        }

        public virtual otCSSRule GetRuleWithSelector(otString selector)
        {

            return mRuleDict.GetValueForKey(selector) as otCSSRule;
        }

        public virtual otCSSRule GetRuleWithSelector(string selector)
        {

            // The plain string is wrapped as an otString so that it goes through the same
            // dictionary lookup as the otString overload.
            otString selectorStr = otString.CreateString(selector);
            return GetRuleWithSelector(selectorStr);
        }

        protected otMutableArray<otObject> mRules;
        protected otDictionary mRuleDict;
    }
}
