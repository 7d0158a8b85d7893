/*
 * Exposes the file path of an object that refers to a local file.
 */
namespace JaldeMex.SmartTemplate.Installation
{
	using FileRepository;

	internal interface ILocalFileReference
	{
		string FilePath { get; }
	}
}
