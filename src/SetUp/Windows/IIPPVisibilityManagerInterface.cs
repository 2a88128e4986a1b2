namespace SetUp.Windows
{
    /// <summary>
    /// Two checks a caller can make before showing IPP.
    /// </summary>
    public interface IIPPVisibilityManagerInterface
    {
        bool DoSystemCheck();
        bool IsReadyToShowIPP();
    }
}
