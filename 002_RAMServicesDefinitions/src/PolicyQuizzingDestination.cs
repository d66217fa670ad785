/*
 * Serializable enum of three destinations with explicit values 0 to 2.
 */
using System;

namespace RAMServices.Definitions
{
    [Serializable()]
    public enum PolicyQuizzingDestination
    {
        CongratulationsPage = 0,
        NumOfChancesLeftPage =1,
        NoChancesLeftPage = 2
    }
}
