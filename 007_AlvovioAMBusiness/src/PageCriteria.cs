/*
 * Holds a validated page number and page size, which are fixed after construction because the
 * setters are private.
 */
using System;

namespace Alvovio.AM.Business
{
    public class PageCriteria
    {
        public int PageNumber { get; private set; }
        public int PageSize { get; private set; }

        /// <summary>
        /// A value below 1 is logged and thrown as an Exception, so (1, 20) passes and (0, 20)
        /// throws.
        /// </summary>
        public PageCriteria(int pageNumber, int pageSize)
        {
            if (pageNumber <= 0)
            {
                string msg = "Invalid page number provided in PageCriteria";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }
            if (pageSize <= 0)
            {
                string msg = "Invalid page size provided in PageCriteria";
                Logger.Instance.Error(msg);
                throw new Exception(msg);
            }

            PageNumber = pageNumber;
            PageSize = pageSize;
        }
    }
}
