using System.Reflection;
using BELVOVEX.Utility;
using Xunit;

namespace ValreLix.Tests;

public class BelvovexUtilityTests
{
	static string VersionFile(string json)
	{
		var path = Path.Combine(Path.GetTempPath(), $"version-{Guid.NewGuid():N}.json");
		File.WriteAllText(path, json);
		return path;
	}

	[Fact]
	public void CheckUpdates_compares_the_published_version_with_the_assembly()
	{
		var assembly = typeof(RhinoTable).Assembly; // 1.0.0.0
		var newer = new PlugInVersionManager(VersionFile("{\"major\":1,\"minor\":2,\"build\":0,\"revision\":0,\"url\":\"u\",\"note\":\"n\"}"), assembly);
		Assert.True(newer.CheckUpdates());
		Assert.True(newer.DownloadAvailable);
		Assert.Equal("1.2.0.0", newer.PublishedVersion.Version);

		var same = new PlugInVersionManager(VersionFile("{\"major\":1,\"minor\":0,\"build\":0,\"revision\":0}"), assembly);
		Assert.False(same.CheckUpdates());
		Assert.Contains("up to date", same.Status);

		var older = new PlugInVersionManager(VersionFile("{\"major\":0,\"minor\":9,\"build\":0,\"revision\":0}"), assembly);
		Assert.False(older.CheckUpdates());
		Assert.Contains("ahead", older.Status);

		var missing = new PlugInVersionManager(Path.Combine(Path.GetTempPath(), "no-such-version.json"), assembly);
		Assert.False(missing.CheckUpdates());
		Assert.Contains("Could not load", missing.Status);
	}
}
