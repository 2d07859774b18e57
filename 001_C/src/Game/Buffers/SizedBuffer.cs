/*
 * Default-constructs the base buffer with the fixed argument 65536.
 */
namespace Game.Buffers{
	public class SizedBuffer : BufferBase{
		public SizedBuffer() : base(65536){}
	}
}
