/*
 * Validation contract for email strings. Validate returns nothing, so a failure is reported by
 * throwing.
 */
using System;

namespace RAM.IntegrationServices.Interfaces.Interfaces
{
    public interface IEmailValidater
    {
        void Validate(String email);
    }
}
