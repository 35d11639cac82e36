using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Microsoft.LiveFX.ResourceModel {
	/// <summary>
	/// DataFeed resource content
	/// </summary>
	[DataContractAttribute(Name = "DataFeedContent", Namespace = "http://user.windows.net")]
	sealed internal class DataFeedResourceContent : ResourceContent {
		/// <summary>
		/// The handler type of the feed.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "HandlerType")]
		internal string HandlerType;

		/// <summary>
		/// The Roles in the feed: contextual assignments for all users with n access to a feed in the mesh.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "Roles")]
		internal Collection<Role> Roles;

		/// <summary>
		/// Determines whether the given feed is a "ghosted" from main-feed listing.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Name = "IsGhosted")]
		internal bool IsGhosted;
	}
}
