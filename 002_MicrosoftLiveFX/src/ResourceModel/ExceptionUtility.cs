/*
 * Turns the body of a failed response into an ErrorResource by reading it as an Atom entry. It
 * returns null when there is no error stream or when reading fails for any reason. FormatException
 * turns a failed operation into the exception callers throw: the service's error message when the
 * body holds one, else the HTTP status, with the transport exception inside.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using Microsoft.Web.Clients;

namespace Microsoft.LiveFX.ResourceModel {
	internal static class ExceptionUtility {
		private static XmlReaderSettings readerSettings;

		public static ErrorResource GetExtendedError(SyndicationOperationContext syndicationOperationContext) {
			if (syndicationOperationContext.ErrorResponseStream != null) {
				try {
					// Settings are created once and reused; CloseInput makes disposing the reader
					// also close the error response stream.
					XmlReaderSettings settings = readerSettings;
					if (settings == null) {
						settings = new XmlReaderSettings();
						settings.IgnoreProcessingInstructions = true;
						settings.IgnoreComments = true;
						settings.CloseInput = true;
						System.Threading.Thread.MemoryBarrier();
						readerSettings = settings;
					}
					using (XmlReader reader = XmlReader.Create(syndicationOperationContext.ErrorResponseStream, settings)) {
						ErrorResource errorResource = new ErrorResource();
						errorResource.LoadFromAtom10(reader);
						return errorResource;
					}
				} catch (Exception) {
				}
			}

			return null;
		}

		public static Exception FormatException(SyndicationOperationContext context) {
			ErrorResource error = GetExtendedError(context);
			string message = error != null ? error.Message : string.Format("{0} ({1}) {2}", context.StatusDescription, (int)context.StatusCode,
				context.Exception == null ? null : context.Exception.Message);
			return new InvalidOperationException(message, context.Exception);
		}

		public static Exception FormatException(WebException exception) {
			HttpWebResponse response = exception.Response as HttpWebResponse;
			if (response == null) {
				return new InvalidOperationException(exception.Message, exception);
			}

			SyndicationOperationContext context = new SyndicationOperationContext();
			context.SetResponse(response);
			context.SetException(exception);
			MemoryStream body = new MemoryStream();
			response.GetResponseStream().CopyTo(body);
			body.Position = 0;
			context.ErrorResponseStream = body;
			return FormatException(context);
		}
	}
}
