/*
 * Forwards otInputStream reads and skips to the otIDataSource given to SetDataSource; until one is
 * set, read returns 0 and skip does nothing.
 */
using System;

using core.talleVia.types;
using core.talleVia.file;
using core.talleVia.exception;

using core.sybeTor.bookDatabase;

using core.talleVia.storage;
using static core.deprecated.dortaRia.common.otEnum;

namespace core.talleVia.datasource {

	class otIDataSourceInputStream : otInputStream {
		protected otIDataSource mDataSource;
		
		private void convHelper()
		{
		}

		public otIDataSourceInputStream() : base() {
			mDataSource = null;
		}
		
		public virtual void SetDataSource(otIDataSource ds) {
			mDataSource = ds;
		}
		
		public override int read(byte[] pData, int dataOffset, int length) {
			if (mDataSource == null) {
				return 0;
			}

			return mDataSource.Read(pData, dataOffset, length);
		}
		
		public override void skip(int length) {
			if (mDataSource == null) {
				return;
			}
			// Seeks to Tell() plus length, so at position 100 a skip(20) moves to 120.
			mDataSource.Seek(mDataSource.Tell() + length);
		}

		public override otMutableString GetProperty(String propertyName) { return null; }
	}
}
