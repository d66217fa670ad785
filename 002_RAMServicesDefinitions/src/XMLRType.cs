using System;

namespace RAMServices.Definitions
{
    /// <summary>
    /// The record of one invitation's response session (XMLR is its response XML) and its progress.
    /// </summary>
    [Serializable()]
    public struct XMLRType
    {
        public Guid InvititationGUID;
        public Guid QuestionnaireGUID;
        public Guid UserGUID;
        public int QuestionCount;
        public int AnsweredCount;
        public float AnsweredPercentage;
        public float UserScore;
        public float PassingPercent;
        public int NumOfChancesLeft;
        public bool IsSubmitted;
        public DateTime CreatedDate;
        public DateTime ModifiedDate;
    }
}
