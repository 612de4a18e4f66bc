using System;

namespace GSN.Rules
{
    /// <summary>
    /// A rule as the settings file holds it: its name and description.
    /// </summary>
    public class Rule : IRule
    {
        private string name;
        private string description;

        public Rule(string name, string description)
        {
            this.name = name;
            this.description = description;
        }
        public string getName()
        {
            return name;
        }
        public string getDescription()
        {
            return description;
        }
    }
}
