namespace Alvovio.AM.Business
{
    /// <remarks>HomePageFileType</remarks>
    public enum HomePageFileType
    {
        /// <summary>
        /// Value One
        /// </summary>
        HeaderLogo = 1,
        /// <summary>
        /// Value Two
        /// </summary>
        BackgroundImage = 2,
        /// <summary>
        /// Value Three
        /// </summary>
        FavoriteIcon = 3
    }
}
