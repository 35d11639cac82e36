/*
 * Wraps a profile resource as a live item that cannot be updated; its added feature is fetching
 * the profile's thumbnail image. Both fetch paths apply only to General profiles with a thumbnail
 * link. They resolve that link against the resource's base URI and read it as a media resource
 * through an operation context from the operating environment. The synchronous path throws a
 * formatted exception on failure and returns null when there is no image. The asynchronous path
 * registers a static handler with AsyncManager and always finishes by raising
 * GetThumbnailImageCompleted with a stream or an error.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Microsoft.Web.Clients;
using Microsoft.LiveFX.ResourceModel;

namespace Microsoft.LiveFX.Client
{
    /// <summary>
    /// Represents a profile. 
    /// </summary>
    public sealed class Profile : LiveItem<ProfileResource>
    {
        /// <summary>
        /// This instance's subscribers. The synchronized accessors change this field, and the
        /// static handler invokes it.
        /// </summary>
        private EventHandler<MediaResourceAsyncEventArgs> getThumbnailImageCompleted;
        /// <summary>
        /// Static and created only once. AsyncManager calls it with the Profile as sender, and it
        /// forwards the call to that profile's own subscribers.
        /// </summary>
        private static EventHandler<MediaResourceAsyncEventArgs> handleGetThumbnailImageComplete;

        ///<summary>
        /// Construct LiveItem of type General
        /// </summary>
        public Profile()
        {
        }

        /// <summary>
        /// Wrap a resource within a LiveItem
        /// </summary>
        /// <param name="resource">resource to wrap within this LiveItem</param>
        public Profile(ProfileResource resource)
            : base(resource)
        {
        }

        /// <summary>
        /// Raised when an asynchronous thumbnail image request completes.
        /// </summary>
        public event EventHandler<MediaResourceAsyncEventArgs> GetThumbnailImageCompleted
        {
            // Synchronized locks the instance during add and remove, so concurrent subscriptions
            // cannot overwrite each other's changes.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                getThumbnailImageCompleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                getThumbnailImageCompleted -= value;
            }
        }

        /// <summary>
        /// Raises NotSupportedException, Update not yet supported on Profile
        /// </summary>
        public override void Update()
        {
            throw new NotSupportedException("Update not supported on Profile");
        }

        /// <summary>
        /// Raises NotSupportedException, Update not yet supported on Profile
        /// </summary>
        protected override void OnUpdateAsync()
        {
            throw new NotSupportedException("Update not supported on Profile");
        }

        /// <summary>
        /// Get the thumbnail image associated with this the profile resource.
        /// </summary>
        /// <returns>Stream corresponding to the thumbnail image resource of the profile, or null if there is none.</returns>
        /// <exception cref="SecurityException">
        /// Security exception if the media resource does not permit read permission for the current authenticated user.
        /// </exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public Stream GetThumbnailImage()
        {
            // verify it if is a general profile resource.
            if (this.Resource.Type == ProfileResource.ProfileType.General)
            {
                // For a General profile, ProfileInfo is cast to GeneralProfile. A null info or a
                // missing link falls through to the null return below.
                GeneralProfile profileInfo = (GeneralProfile)this.Resource.ProfileInfo;
                if (profileInfo != null && profileInfo.ThumbnailImageLink != null)
                {
                    // The thumbnail link is resolved relative to the resource's base URI.
                    Uri uri = new Uri(this.Resource.BaseUri, profileInfo.ThumbnailImageLink);
                    var context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(false);
                    var thumbnailImageStream = AtomPubClient.ReadMediaResource(uri, context);

                    // The stream is returned only when the context reports success; otherwise the
                    // context's state is turned into an exception.
                    if (!context.WasOperationSuccessful)
                    {
                        throw ExceptionUtility.FormatException(context);
                    }

                    return thumbnailImageStream;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the thumbnail image associated with the profile resource asynchronously
        /// </summary>
        /// <param name="userState">An user supplied object to be passed to the GetThumbnailImageCompleted</param>
        public void GetThumbnailImageAsync(object userState)
        {
            // Prepared before any branch, so every path below, including the case with no image,
            // can finish through CompleteAsyncGetThumbnailImage.
            this.PrepareAsyncGetThumbnailImage(userState);

            // verify it if is a general profile resource.
            if (this.Resource.Type == ProfileResource.ProfileType.General)
            {
                GeneralProfile profileInfo = (GeneralProfile)this.Resource.ProfileInfo;
                if (profileInfo != null && profileInfo.ThumbnailImageLink != null)
                {
                    Uri uri = new Uri(this.Resource.BaseUri, profileInfo.ThumbnailImageLink);
                    var context = this.LiveOperatingEnvironment.CreateSyndicationOperationContext(false);
                    // An unsuccessful context becomes an error completion; otherwise the stream is
                    // passed on with no error.
                    AtomPubClient.ReadMediaResourceAsync(
                        uri,
                        context,
                        (s, c) =>
                        {
                            if (!c.WasOperationSuccessful)
                            { 
                                var exception = ExceptionUtility.FormatException(c);
                                this.CompleteAsyncGetThumbnailImage(null, exception);
                                return;
                            }

                            this.CompleteAsyncGetThumbnailImage(s, null);
                        });
                    // Returns at once; completion comes later from the callback.
                    return;
                }
            }

            // Profiles that are not General, or that have no thumbnail link, complete right away
            // with neither a stream nor an error, matching the synchronous null result.
            CompleteAsyncGetThumbnailImage(null, null);
        }

        /// <summary>
        /// Raises the <see cref="GetThumbnailImageCompleted"/> event.
        /// </summary>
        /// <param name="e">The <see cref="MediaResourceAsyncEventArgs"/> instance.</param>
        private static void HandleGetThumbnailImageComplete(object sender, MediaResourceAsyncEventArgs e)
        {
            // AsyncManager supplies the Profile that prepared the operation as the sender.
            Profile source = (Profile)sender;

            if (source.getThumbnailImageCompleted != null)
            {
                // Subscribers receive the same event args AsyncManager passed in, with the profile
                // as sender.
                source.getThumbnailImageCompleted(source, e);
            }
        }

        /// <summary>
        /// Prepares the async Get image.
        /// </summary>
        /// <param name="userState">User Supplied State object.</param>
        private void PrepareAsyncGetThumbnailImage(object userState)
        {
            if (handleGetThumbnailImageComplete == null)
            {
                // Cached in a static field, so every call passes the same delegate instance to
                // PrepareAsync.
                handleGetThumbnailImageComplete = HandleGetThumbnailImageComplete;
            }

            // Prepare and bind the async command
            AsyncManager.PrepareAsync<MediaResourceAsyncEventArgs>(this, handleGetThumbnailImageComplete, userState);
        }

        /// <summary>
        /// Completes the async Get image.
        /// </summary>
        /// <param name="stream">Stream carrying the thumbnail image.</param>
        /// <param name="e">Exception that occured in the async call.</param>
        private void CompleteAsyncGetThumbnailImage(Stream stream, Exception e)
        {
            // Event raised should be in context.
            AsyncManager.Complete(new MediaResourceAsyncEventArgs(stream, e, AsyncManager.UserSuppliedState));
        }
    }
}
