/*
 * Base archive wrapper around one storage file. Creation resolves or creates the file according to
 * a creation option, then builds the instance through IoC. Extraction copies an entry to a
 * destination file in 1 MiB chunks, using the entry stream from GetFileIOForFileAtPathInArchive.
 * That method returns null here, so extraction returns false unless a subclass overrides it. The
 * zip and unzip methods have empty bodies, and the compression level is only stored.
 */
using System;
using core.talleVia.util;
using core.talleVia.types;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.file;
using core.talleVia.storage;
using core.deprecated.dortaRia.common;
using core.talleVia.exception;
using core.talleVia.zip;

namespace core.talleVia.zip {
internal class otZipArchive : otObject {

	private void convHelper() {
	}

	//
	// Static
	//
	public static otZipArchive CreateInstance(IStorageFolder folder, String path, otEnum.CreationOptions options) {
		IStorageFile file = folder.GetFile(path);
		// FailIfExists with an existing file yields null.
		if (file != null && (options == otEnum.CreationOptions.CreationOptionFailIfExists))
			return null;
		
		
		// A missing file, or ReplaceExisting, creates the file. Any other option reuses an
		// existing file as it is.
		if ((file == null) || (options == otEnum.CreationOptions.CreationOptionReplaceExisting))
			file = folder.CreateFile(path, options);
	
		if (file == null)
			return null;

		return CreateInstance(file);
	}

	public static otZipArchive CreateInstance(IStorageFile file) {
		// The instance comes from IoC rather than the constructor, so the file is assigned
		// afterwards.
		var zip = IoC.Get<otZipArchive>();
		zip.mFile = file;

		return zip;
	}

	public otZipArchive(IStorageFile file) {
		mFile = file;
	}

	virtual public otFile GetFileIOForFileAtPathInArchive(otMutableString filePath) {
		return null;
	}
	
	virtual public bool ExtractFileAtPathInArchiveToFile(otMutableString filePath, IStorageFile destFile) {
		bool ret = false;
		otFile shellFile = GetFileIOForFileAtPathInArchive(filePath);

		if (shellFile == null)
			return false;
		
		otFile storageFile = otFile.CreateInstance();
		storageFile.SetFileReference(destFile);
		
		try {
			shellFile.Open();
			storageFile.Open(otFile.CRDWR);
			
			// The loop stops when Read returns zero or less; each Write copies only bytesRead
			// bytes of the buffer.
			byte[] buffer = new byte[1024*1024];
			int bytesRead = 0;
			while ((bytesRead = shellFile.Read(buffer, 1024*1024)) > 0) {
				storageFile.Write(buffer, bytesRead);
			}
			
			shellFile.Close();
			storageFile.Close();
			buffer = null;
			ret = true;
		}
		catch(otException ex) {
			// Only otException is caught. The error is logged with the destination path, or an
			// empty path, and the method returns false.
			otLogger.Instance().LogError("Error unzipping file '%1$@': %2$@".PrintF(destFile != null ? destFile.GetPath() : "",
				(ex == null || ex.GetErrorMessage() == null ? "" : ex.GetErrorMessage().ToPlatformString())));
		}
		
		storageFile = null;
		return ret;
	}

	virtual public void SetCompressionLevel(int level) {
		commpression_level = level;
	}

	virtual public void ZipContentsOfFolder(IStorageFolder folder) {

	}

	virtual public void UnzipContentsToFolder(IStorageFolder folder) {
	}


	protected IStorageFile mFile;
	protected int commpression_level;
}}
