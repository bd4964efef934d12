namespace COMAdmin
{
    /// <summary>
    /// The catalog collection as its class COMAdminCatalogCollectionClass implements it,
    /// beside ICatalogCollection.
    /// </summary>
    public interface COMAdminCatalogCollection
    {
    }

    /// <summary>
    /// The catalog object as its class COMAdminCatalogObjectClass implements it, beside
    /// ICatalogObject.
    /// </summary>
    public interface COMAdminCatalogObject
    {
    }
}
