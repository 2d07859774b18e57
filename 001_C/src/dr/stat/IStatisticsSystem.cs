/*
 * Declares a statistics backend: pause and quit notices, named events with properties, flushing.
 */
namespace dr.stat
{
  public interface IStatisticsSystem
  {
    void OnPause( bool pause );
    void OnQuit();

    void SendEvent( string eventName, EventPropertyCollection properties );

    void FlushEvents();
  }
}
