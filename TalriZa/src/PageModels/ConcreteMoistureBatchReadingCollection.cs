/*
 * Closes the generic reading collection over concrete moisture batch and reading types, with
 * BatchReadingItem rows. It has no members.
 */
namespace TalriZa.PageModels
{
	using TalriZa.Model;
	using TalriZa.Services;
	using Plugin.Geolocator.Abstractions;

	public class ConcreteMoistureBatchReadingCollection : BatchReadingCollection<
														BatchReadingItem,
														ConcreteMoistureBatch,
														ConcreteMoistureBatchReading>
	{ }
}
