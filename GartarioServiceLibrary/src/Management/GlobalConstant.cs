/*
 * Holds shared byte constants as static readonly fields, with no behaviour.
 */
namespace GartarioServiceLibrary.Management
{
	class GlobalConstant
	{
		public static readonly byte START_CONDITION = 0xF0;
		public static readonly byte STOP_CONDITION = 0x0F;
		public static readonly byte ERASE_DONE = 0x18;
	}
}
