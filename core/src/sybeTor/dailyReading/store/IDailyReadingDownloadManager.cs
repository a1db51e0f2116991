/*
 * Contract with one call that starts downloading a reading template chosen by id.
 */
namespace core.sybeTor.dailyReading.store {
public interface IDailyReadingDownloadManager
{
	void StartDownloadOfTemplateFromId(long templateId);

}
}
