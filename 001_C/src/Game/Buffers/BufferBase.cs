namespace Game.Buffers
{
  //
  // Decription:
  //  Byte buffer of a fixed capacity (base of SizedBuffer)
  //
  public abstract class BufferBase
  {
    protected byte[] m_buffer;

    /// <summary>
    /// Allocates the zero-filled array once at the given capacity; a negative capacity throws.
    /// </summary>
    protected BufferBase( int capacity )
    {
      m_buffer = new byte[capacity];
    }
  }
}
