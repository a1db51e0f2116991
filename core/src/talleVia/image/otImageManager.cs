/*
 * Serves images by integer id or by hash string from one shared instance. A few fixed ids are
 * loaded by file name on each call, and every other id is looked up in a list of cached images.
 * Images stored under a hash go into a second cache. The instance registers for "LowMemory" when
 * it is built and empties both caches when that notification arrives. Helper methods turn
 * note-icon indexes into image ids, and image ids into 1-based icon record indexes and then into
 * datasource record numbers.
 */
using System;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.graphics;
using core.talleVia.datasource;
using core.talleVia.util;
using core.talleVia.application;
using core.deprecated.dortaRia.common;

namespace core.talleVia.image{
/// <summary>
/// Each cache is a pair of parallel lists, where entry i of one list belongs with entry i of the
/// other.
/// </summary>
internal class otImageManager:otObject{
	
	/// <summary>
	/// Scanned by GetRecordNumberForImgRecordIndex; the constructor leaves it null.
	/// </summary>
	protected otIDataSource mDatasource;

	/// <summary>
	/// mLoadedImgs[i] is the image for the otInt32 id at mLoadedImgIds[i].
	/// </summary>
	protected otMutableArray<otObject> mLoadedImgs;
	protected otMutableArray<otObject> mLoadedImgIds;
	/// <summary>
	/// mImgHash[i] holds the hash string for the image at mImgsForHash[i].
	/// </summary>
	protected otMutableArray<otObject> mImgHash;
	protected otMutableArray<otObject> mImgsForHash;

	public otImageManager(){
		mDatasource=null;
		mLoadedImgs = new otMutableArray<otObject>();
		mLoadedImgIds = new otMutableArray<otObject>();
		mImgHash = new otMutableArray<otObject>();
		mImgsForHash = new otMutableArray<otObject>();
		// This registration is how HandleNotification receives "LowMemory" and drops all cached
		// images.
		otNotificationCenter.Instance().RegisterObjectForNotification(this, "LowMemory");
	}

	/// <summary>
	/// Creates the instance on the first call and returns that same object on every later call.
	/// </summary>
	public static otImageManager Instance() {
		if(mInstance == null){
			mInstance = new otImageManager();
		}
		return mInstance;
	}


	/// <summary>
	/// A fixed id loads its named file on every call. Any other id, or a fixed id whose load
	/// returns null, falls back to the id cache, which can also return null.
	/// </summary>
	public virtual otImage GetImageForId(int imgId){
		otImage imgResult = null;

		switch(imgId){
		case otConstValues.IMG_CheckBox_Checked:
		case otConstValues.IMG_CheckBox_Checked_16x16:
			imgResult = otImage.GetNamedImage(otMutableString.CreateMutableString("common/Approved_Checkbox.png"));
			break;
		case otConstValues.IMG_CheckBox_UnChecked:
		case otConstValues.IMG_CheckBox_UnChecked_16x16:
			imgResult = otImage.GetNamedImage(otMutableString.CreateMutableString("common/Unselected_Checkbox.png"));
			break;

		case 201:
		case 202:
			imgResult = otImage.GetNamedImage(otMutableString.CreateMutableString("mainScreen/reading_plans_button.png"));
			break;
		}

		if(imgResult == null){
			imgResult = GetImageForIdFromCache(imgId);
		}

		return imgResult;
	}

	/// <summary>
	/// Linear search in append order, so if an id is present twice, the earlier image is returned.
	/// </summary>
	protected virtual otImage GetImageForIdFromCache(int imgId){
		int loadedImgLen = mLoadedImgIds.Length();
		for(int i = 0; i < loadedImgLen; ++i){
			if(((otInt32)mLoadedImgIds.GetAt(i)).GetValue() == imgId){
				return (otImage)mLoadedImgs.GetAt(i);
			}
		}
		return null;
	}


	public virtual int GetDefaultNoteIconId(){
		return 113;
	}

	public virtual int GetNumberOfNoteIcons(){
		return 60;
	}

	/// <summary>
	/// Index 0 gives 100, and any index i of 1 or more gives 101 + i, so 1 gives 102 and 59 gives
	/// 160. Id 101 is never produced.
	/// </summary>
	public virtual int GetNoteImageIdAtIndex(int index){
		if(index==0)return 100;
		return 102 + index - 1;	// Only needs to work for 0-59
	}

	/// <summary>
	/// Counts only icon records, starting at 1, so index 1 returns the record number of the first
	/// icon record. An index of 0, or an index past the last icon record, returns 0.
	/// </summary>
	protected virtual int GetRecordNumberForImgRecordIndex(int index){
		int imgRecordIndex=0;
		for(int recordCount=mDatasource.GetNumberOfRecords(), recordIndex=0; recordIndex < recordCount; recordIndex++){
			if(mDatasource.GetUsageFromRecordNumber(recordIndex)==otConstValues.recordUsage_IconsForDocText){
				imgRecordIndex++;
				if(imgRecordIndex == index){
					return recordIndex;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Ids 100 to 208 mostly map to id - 99, so 113 gives 14. Ids 177 and 178 are swapped (177
	/// gives 79, 178 gives 78). Any other id returns 0.
	/// </summary>
	protected virtual int GetImgRecordIndexNumberForImageId(int imgId){
		switch(imgId){
		case 100:	return 1;
		case 101:	return 2;
		case 102:	return 3;
		case 103:	return 4;
		case 104:	return 5;
		case 105:	return 6;
		case 106:	return 7;
		case 107:	return 8;
		case 108:	return 9;
		case 109:	return 10;
		case 110:	return 11;
		case 111:	return 12;
		case 112:	return 13;
		case 113:	return 14;
		case 114:	return 15;
		case 115:	return 16;
		case 116:	return 17;
		case 117:	return 18;
		case 118:	return 19;
		case 119:	return 20;
		case 120:	return 21;
		case 121:	return 22;
		case 122:	return 23;
		case 123:	return 24;
		case 124:	return 25;
		case 125:	return 26;
		case 126:	return 27;
		case 127:	return 28;
		case 128:	return 29;
		case 129:	return 30;
		case 130:	return 31;
		case 131:	return 32;
		case 132:	return 33;
		case 133:	return 34;
		case 134:	return 35;
		case 135:	return 36;
		case 136:	return 37;
		case 137:	return 38;
		case 138:	return 39;
		case 139:	return 40;
		case 140:	return 41;
		case 141:	return 42;
		case 142:	return 43;
		case 143:	return 44;
		case 144:	return 45;
		case 145:	return 46;
		case 146:	return 47;
		case 147:	return 48;
		case 148:	return 49;
		case 149:	return 50;
		case 150:	return 51;
		case 151:	return 52;
		case 152:	return 53;
		case 153:	return 54;
		case 154:	return 55;
		case 155:	return 56;
		case 156:	return 57;
		case 157:	return 58;
		case 158:	return 59;
		case 159:	return 60;

		case 160:	return 61;
        case 161:	return 62;
        case 162:	return 63;
        case 163:	return 64;
        case 164:	return 65;
        case 165:	return 66;
        case 166:	return 67;
        case 167:	return 68;
        case 168:	return 69;
        case 169:	return 70;
        case 170:	return 71;
        case 171:	return 72;
        case 172:	return 73;
        case 173:	return 74;
        case 174:	return 75;
        case 175:	return 76;
        case 176:	return 77;
        case 178:	return 78;
        case 177:	return 79;
        case 179:	return 80;
        case 180:	return 81;
        case 181:	return 82;
        case 182:	return 83;
        case 183:	return 84;
        case 184:	return 85;
        case 185:	return 86;
        case 186:	return 87;
        case 187:	return 88;
        case 188:	return 89;
        case 189:	return 90;
        case 190:	return 91;
        case 191:	return 92;
        case 192:	return 93;
        case 193:	return 94;
        case 194:	return 95;
        case 195:	return 96;
        case 196:	return 97;
        case 197:	return 98;
        case 198:	return 99;
        case 199:	return 100;
        case 200:	return 101;
        case 201:	return 102;
        case 202:	return 103;
        case 203:	return 104;
        case 204:	return 105;
        case 205:	return 106;
        case 206:	return 107;

		case 207: return 108;

		case 208:		return 109;

        }
		return 0;
	}


	/// <summary>
	/// Returns the image paired with the first matching hash in append order, or null if no hash
	/// matches.
	/// </summary>
	public virtual otImage GetImageForHash(string hash){
		for(int hashLen = mImgHash.Length(), i = 0; i < hashLen; ++i){
			if(((otMutableString)mImgHash.GetAt(i)).Equals(hash, true)){
				return (otImage)mImgsForHash.GetAt(i);
			}
		}
		return null;
	}

	/// <summary>
	/// A null hash or a null image adds nothing. A repeated hash is appended again, but lookups
	/// still return the image that was added first. The image stays in the cache until Clear.
	/// </summary>
	public virtual void AddImageForHash_TransferOwnership(string hash, otImage img){
		if(hash!=null && img!=null){
			otMutableString hashMutableString = otMutableString.CreateMutableString(hash);
			mImgHash.Append(hashMutableString);
			hashMutableString = null;
			mImgsForHash.Append(img);
		}
	}

	/// <summary>
	/// All four lists are emptied together so that each parallel pair stays aligned.
	/// </summary>
	public virtual void Clear(){
		mLoadedImgs.Clear();
		mLoadedImgIds.Clear();
		mImgHash.Clear();
		mImgsForHash.Clear();
	}

	/// <summary>
	/// The name is compared with Stricmp; any other notification goes to the base handler.
	/// </summary>
	public override void HandleNotification(otObject sender, string notficatonName, otObject notificicationData){
		if(otStringUtilities.Stricmp(notficatonName, "LowMemory")==0){
			Clear();
		}
		else{
			base.HandleNotification(sender, notficatonName, notificicationData);
		}
	}

	// Variables
	static otImageManager mInstance = null;
}
}
