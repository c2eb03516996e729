/*
 * Releases the map once; later calls return at once. It stops the timer, detaches listeners,
 * destroys and unregisters every cell, clears the record and tasks, and drops references.
 */
using System.Globalization;

namespace Assets.game.match3.model
{
    partial class Match3Map
    {
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            if (_gameTimer != null)
            {
                _gameTimer.Dispose();
            }
            _gameTimer = null;

            if (MapEvents != null)
            {
                MapEvents.DetachEvent();
            }
            MapEvents = null;

            foreach (var item in _fieldCells)
            {
                item.Value.Destroy();
                RemoveChild(item.Key.ToString(CultureInfo.InvariantCulture));
            }

            // Afterwards both indexers find no cells.
            _fieldCells.Clear();

            if (Record != null)
            {
                Record.Clear();
            }
            if (_tasks != null)
            {
                _tasks.Clear();
            }

            _tuner = null;
            if (_skinnerBox != null)
            {
                _skinnerBox.Destroy();
            }
            _skinnerBox = null;
            FrameworkRandom = null;
            _thunderstormBooster = null;
        }
    }
}
