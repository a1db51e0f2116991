/*
 * Holds one record-layout entry of four 16-bit values and moves it to and from a byte stream in
 * ARM byte order, 8 bytes each way, with read and write using the same field order.
 */
using core.talleVia.@file;
using core.talleVia.prideDexs;

namespace core.sybeTor.bookDatabase
{
	/// <summary>
	/// Four 16-bit ARM-order fields that give a run of records and its use; read and write are 8
	/// bytes each.
	/// </summary>
	class otRecordLayout:otObject
	{
	    private void convHelper()
	    {
                    
	    }
	    public otRecordLayout()
		{
			BeginRecordNumber = 0;
			NumberRecords = 0;
			RecordUsage = 0;
			DatabaseSection = 0;
		}

		public int BeginRecordNumber;
		public int NumberRecords;
		public int RecordUsage;
		public int DatabaseSection;

		public virtual bool read(core.talleVia.@file.otByteParser byteParser)
		{
			// This read order is the stored layout and must match write; reordering either one
			// shifts every later field.
			BeginRecordNumber = byteParser.NextInt16_FromArm();
			NumberRecords = byteParser.NextInt16_FromArm();
			RecordUsage = byteParser.NextInt16_FromArm();
			DatabaseSection = byteParser.NextInt16_FromArm();
			// Always returns true; the values read are not checked.
			return true;
		}

		public virtual bool write(otByteBuilder byteBuilder)
		{
			byteBuilder.PutNextInt16_Arm(BeginRecordNumber);
			byteBuilder.PutNextInt16_Arm(NumberRecords);
			byteBuilder.PutNextInt16_Arm(RecordUsage);
			byteBuilder.PutNextInt16_Arm(DatabaseSection);
			return true;
		}
	}
}
