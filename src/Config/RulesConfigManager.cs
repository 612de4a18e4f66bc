/*
 * Turns the Rule children of the Rules element into an IRule array in document order, and writes
 * an array back as one Rules element whose Rule children each hold Name then Description, so a
 * saved list loads back unchanged.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using GSN.Rules;

namespace GSN.Config
{
    /// <summary>
    /// Reads and writes the Rules element of the settings file: Rules/Rule/Name and Description.
    /// </summary>
    public class RulesConfigManager
    {
        public static IRule[] loadRules(XmlNodeList ruleNodes)
        {
            List<IRule> rules = new List<IRule>();
            foreach (XmlNode node in ruleNodes)
            {
                // Each Rule node needs both children: a missing one makes SelectSingleNode return
                // null and the InnerText read throw.
                rules.Add(new Rule(node.SelectSingleNode("Name").InnerText,
                    node.SelectSingleNode("Description").InnerText));
            }
            return rules.ToArray();
        }
        public static void saveRules(IRule[] rules, XmlWriter xw)
        {
            xw.WriteStartElement("Rules");
            foreach (IRule rule in rules)
            {
                xw.WriteStartElement("Rule");
                xw.WriteElementString("Name", rule.getName());
                xw.WriteElementString("Description", rule.getDescription());
                xw.WriteEndElement();
            }
            xw.WriteEndElement();
        }
    }
}
