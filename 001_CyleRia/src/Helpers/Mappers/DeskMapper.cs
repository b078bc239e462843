/*
 * Builds anonymous objects, ready for JSON serialization, that model a help-desk email case from a
 * contact message and an attachment from raw file bytes.
 */
using System;
using System.Linq;
using CyleRia.Models.Views;

namespace CyleRia.Helpers.Mappers
{
	public static class DeskMapper
	{
		public static object ContactMessageModelToApiModel(this ContactMessageModel model)
		{
			// This one address fills from, to and cc, while the visitor's address goes only in
			// from_address.
			var address = "support@company.example";
			return new
			{
				type = "email",
				subject = model.Subject,
				_links = new { assigned_group = new { href = "/api/v2/groups/713074", @class = "group" } },
				email = new { type = "in", from = address, from_address = model.Email, to = address, cc = address, subject = model.Subject, body = model.Message }
			};
		}

		/// <summary>
		/// Bytes are Base64-encoded, and content_type is text/plain whatever the filename says.
		/// </summary>
		public static object FileToDeskCreateAttachmentModel(byte[] bytes, string filename)
		{
			return new
			{
				name = filename,
				content_type = "text/plain",
				content = Convert.ToBase64String(bytes),
			};
		}
	}
}
