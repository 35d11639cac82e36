/*
 * Turns the body of a failed response into an ErrorResource by reading it as an Atom entry. It
 * returns null when there is no error stream or when reading fails for any reason.
 */
using System;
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
					if (readerSettings == null) {
						readerSettings = new XmlReaderSettings();
						readerSettings.IgnoreProcessingInstructions = true;
						readerSettings.IgnoreComments = true;
						readerSettings.CloseInput = true;
					}
					using (XmlReader reader = XmlReader.Create(syndicationOperationContext.ErrorResponseStream, readerSettings)) {
						ErrorResource errorResource = new ErrorResource();
						errorResource.LoadFromAtom10(reader);
						return errorResource;
					}
				} catch (Exception) {
				}
			}

			return null;
		}
	}
}
