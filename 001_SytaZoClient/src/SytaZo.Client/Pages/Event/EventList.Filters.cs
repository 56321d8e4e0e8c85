/*
 * Stores each filter value under its key, overwriting any earlier one, then reloads the grid's
 * server data.
 */
using System.Threading.Tasks;

namespace SytaZo.Client.Pages.Event
{
    public partial class EventList
    {
        private async Task FilterUpdatedAsync(string filter, string value)
        {
            this._stringFilters[filter] = value;

            await this._dataGrid.ReloadServerData();
        }
    }
}
