/*
 * A rule's name and description, the two values stored per rule.
 */
using System;

namespace GSN.Rules
{
    public interface IRule
    {
        string getName();
        string getDescription();
    }
}
