/*
 * Checks SAM account input as a raw name, a name passed as a parameter, an ADAccountInfo or a
 * GUID, or checks that a named account exists. The three ValidateSAMAccount overloads are chosen
 * by argument type.
 */
using System;
using RAM.IntegrationServices.Interfaces.DataContracts;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    public interface ISAMAccountValidater
    {
        void ValidateSAMAccount(String samAccountName);
        void ValidateSAMAccountParameter(String samAccountName);
        void ValidateSAMAccount(ADAccountInfo adAccountInfo);
        void ValidateSAMAccount(Guid samAccountGUID);
        void ValidateSAMAccountExists(String samAccountName);
    }
}
