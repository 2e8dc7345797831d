// Namespaces that first-commit files name in a using directive but that hold no type.

// Named by OneDriveStorageProviderService.
namespace AppLimit.CloudComputing.SharpBox.DataBinding
{
}
