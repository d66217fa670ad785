/*
 * Serializable holder for one answer choice and its weight, both kept as strings.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public  class Answer
    {
        public string Choice;
        public string Weight;
    }
}
