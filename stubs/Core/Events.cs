// Stand-in of the platform (Welririx.Core), not the platform: only what the module calls.
using System;
using Welririx.Core.Business;

namespace Welririx.Core
{
	/// <summary>
	/// An event of a business object, named by product family, object and event name.
	/// </summary>
	public interface IWelririxEvent : IComponent
	{
		string ProductFamilyName { get; set; }
		string BusinessObjectName { get; set; }
		string Name { get; set; }
		IEventHandlerCollection AssociatedEvents { get; }
	}

	/// <summary>
	/// A formula handler attached to an event.
	/// </summary>
	public interface IEventHandler : IComponent
	{
		int HandlerKey { get; set; }
		string HandlerDisplayName { get; set; }
	}

	/// <summary>
	/// The handlers of one event.
	/// </summary>
	public interface IEventHandlerCollection : IComponentCollection
	{
	}

	[Serializable]
	[Table("WEVENT")]
	public class WelririxEvent : Component, IWelririxEvent
	{
		[Column("EVENTKEY", Key = true, Identity = true)]
		public int EventKey { get; set; }

		[Column("FAMILY")]
		public string ProductFamilyName { get; set; }

		[Column("BUSOBJECT")]
		public string BusinessObjectName { get; set; }

		[Column("NAME")]
		public string Name { get; set; }

		[Collection("Event")]
		public IEventHandlerCollection AssociatedEvents { get; set; }
	}

	[Serializable]
	[Table("WEVENTHANDLER")]
	public class EventHandler : Component, IEventHandler
	{
		[Column("HANDLERKEY", Key = true, Identity = true)]
		public int HandlerKey { get; set; }

		[Column("EVENTKEY")]
		public int Event { get; set; }

		[Column("DISPLAYNAME")]
		public string HandlerDisplayName { get; set; }
	}

	[Serializable]
	public class EventHandlerCollection : ComponentCollection<IEventHandler>, IEventHandlerCollection
	{
		[ParentKey("EVENTKEY")]
		public int Event { get; set; }
	}
}
