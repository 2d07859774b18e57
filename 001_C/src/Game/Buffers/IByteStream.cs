/*
 * Declares a writable byte stream with position queries, seeking and flushing.
 */
namespace Game.Buffers
{
  public interface IByteStream
  {
    long GetPosition();
    void Flush();
    void Seek( int position );
    void Write( byte[] buffer, int offset, int count );
  }
}
