/*
 * Holds one queued asynchronous load request, keyed by bundle path, name and type, plus the cancel
 * flag set by ResourceMaker.
 */
using System;

namespace IxteTra {

public class ResourceLoadingTask {
	public string bundle_vpath = string.Empty;
	public string resource_name = string.Empty;
	public Type resource_type;
	public bool cancel;
	
	public ResourceLoadingTask(string bundlepath, string res_name, Type type) {
		bundle_vpath = bundlepath;
		resource_name = res_name;
		resource_type = type;
	}
}
} // namespace IxteTra
