namespace BiblePlus.ViewModels.Store
{
    /// <summary>
    /// The store pages the app links to (WebStoreViewModel.GetUri).
    /// </summary>
    public enum otWebPage
    {
        BookStore,
        FreeBooks,
        PurchasedBooks,
        ResourceGuideContent,
    }
}
