namespace Alvovio.AM.Business
{
    /// <summary>
    /// An asset owner's invitation status in the asset tree (OwnerInvitationStatus). The codes
    /// are the database's; the code shows only NotEligible, an owner who may not attest, and its
    /// value is not shown: the first code after the invitation statuses 0 to 8 is taken.
    /// </summary>
    public enum InvitationStatus
    {
        NotEligible = 9
    }
}
