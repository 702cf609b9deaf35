namespace Rennora.Data.Mapping
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Contains a collection of <see cref="MapItem"/> objects.
    /// </summary>
	public class MapItemCollection : Collection<MapItem>
	{
	}
}
