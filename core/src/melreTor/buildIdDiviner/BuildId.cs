/*
 * Reports fixed build identity values: a date text, a UTC build instant, four numeric version
 * parts, a builder number and two short commit ids. The virtual methods return the internal string
 * type, and the explicit IBuildId members cast those same results to plain strings, so overriding
 * a virtual method also changes what the interface reports.
 */
using System;
using core.talleVia.types;

namespace core.melreTor.buildIdDiviner {
internal class BuildId : IBuildId {
	public virtual otString GetBuildDateString() {
		return (otString)"Monday, January 08, 2018 at 9:31:28";
	}
	
	public virtual DateTime GetActualBuildDate() {
		return new DateTime(2018, 1, 8, 17, 31, 28, DateTimeKind.Utc);
	}
	
	public virtual int GetMajorBuildId() {
		return 6;
	}
	
	public virtual int GetMinorBuildId() {
		return 1;
	}
	
	public virtual int GetSubMinorBuildId() {
		return 1;
	}
	
	public virtual int GetSubSubMinorBuildId() {
		return 1994;
	}
	
	public virtual int GetDocBuilderId() {
		return 158;
	}
	
	public virtual otString GetFullBuildIdString() {
		// This is a literal, not built from the four part methods above, so the two stay in step
		// only when both are edited.
		return (otString)"6.1.1.1994";
	}
	
	public virtual otString GetPlatformCommit() {
		return (otString)"12bac3b";
	}
	
	public virtual otString GetCoreVersionControlIdString() {
		return (otString)"6c10652";
	}
	
	string IBuildId.GetPlatformCommit() {
		return (string) GetPlatformCommit();
	}
	
	/// <summary>
	/// The interface's core commit is served by GetCoreVersionControlIdString, not by a method of
	/// the same name.
	/// </summary>
	string IBuildId.GetCoreCommit() {
		return (string) GetCoreVersionControlIdString();
	}
	
	string IBuildId.GetFullBuildIdString() {
		return (string) GetFullBuildIdString();
	}
	
	string IBuildId.GetBuildDateString() {
		return (string) GetBuildDateString();
	}
}
}
