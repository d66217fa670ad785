/*
 * Carries the filter and paging values for a question data list query; PageSize starts at -1 and
 * PageNo at 1 until a caller sets them.
 */
using System;

namespace Alvovio.AM.Business
{
    [Serializable]
    public class QuestionDataListCriteria
    {
        private int _pageSize = -1;
        private int _pageNo = 1;

        public string InvitationID { get; set; }
        public string OcilID { get; set; }
        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
        public int PageNo
        {
            get { return _pageNo; }
            set { _pageNo = value; }
        }
    }
}
