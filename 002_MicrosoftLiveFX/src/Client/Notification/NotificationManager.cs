/*
 * Keeps client-side state for one notification queue and the subscriptions that feed it, and talks
 * to the service over AtomPub. Before creating a subscription it makes sure the queue exists. The
 * synchronous path creates the queue inline or blocks on an event. The asynchronous path parks
 * later requests in a pending map and sends them once the queue's creation callback runs. Two
 * timers started in the constructor do the rest: one polls the queue, raises
 * NotificationDownloaded on the creating thread's context and acknowledges by writing back the
 * last watermark, and the other re-sends every cached subscription. One ReaderWriterLock guards
 * the shared fields.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.ServiceModel.Syndication;
using System.ComponentModel;

using Microsoft.Web.Clients;
using Microsoft.LiveFX.ResourceModel;

namespace Microsoft.LiveFX.Client.Notification {
    /// <summary>
    /// Owns the queue resource, the subscription cache and both timers. Every public member checks
    /// the disposed flag first and throws ObjectDisposedException once Dispose has run.
    /// </summary>
    internal sealed class NotificationManager : IDisposable {
        private NotificationQueueResource notificationQueue;
        /// <summary>
        /// creatingNotificationQueue is set while a queue creation is pending.
        /// readingNotification stops a timer tick from starting a poll while the previous poll is
        /// still waiting for its acknowledgement.
        /// </summary>
        private bool creatingNotificationQueue, readingNotification;
        /// <summary>
        /// Cache of the server's latest copy of each subscription, keyed by the watched resource
        /// link. Renewal and queue-loss recovery work from this map.
        /// </summary>
        private Dictionary<Uri, SubscriptionResource> subscriptions;
        /// <summary>
        /// Subscriptions requested while the queue is still being created, held with their
        /// callbacks. The map is created lazily and emptied once the creation ends.
        /// </summary>
        private Dictionary<Uri, SubscriptionToCreate> subscriptionsToCreate;
        /// <summary>
        /// Guards the fields above. Callers take it only around field access and copy what they
        /// need, so network requests run without the lock held.
        /// </summary>
        private ReaderWriterLock syncObj;
        private Uri baseUri;
        /// <summary>
        /// Reset when a queue creation starts and set when it ends, whether or not it succeeded,
        /// releasing any synchronous CreateSubscription call waiting on it.
        /// </summary>
        private ManualResetEvent createNotificationQueueCompleteEvent;
        private bool disposed;
        private readonly string authToken;
        private readonly AuthenticationTokenType authTokenType;
        private readonly CookieContainer cookies;
        private readonly string localAuthToken;
        /// <summary>
        /// Milliseconds between queue polls, 5000 = 5 s. The value in place when the constructor
        /// runs becomes the timer's due time and period.
        /// </summary>
        private int pollingInterval = 5000;
        /// <summary>
        /// Milliseconds between subscription renewals, 3600000 = 60 × 60 × 1000, one hour.
        /// </summary>
        private int subscriptionRenewalInterval = 3600000;
        private Timer notificationQueueTimer;
        private Timer subscriptionRenewalTimer;

        /// <summary>
        /// Captured in the constructor so events raised from timer and network threads are posted
        /// back to the constructing thread's synchronization context.
        /// </summary>
        private AsyncOperation asyncOp;

        public event Action<IEnumerable<NotificationResource>> NotificationDownloaded;
        public event Action<SubscriptionResource> SubscriptionChanged;

        #region Constructors
		public NotificationManager(Uri baseUri) {
			this.baseUri = baseUri;
			notificationQueue = null;
			subscriptions = new Dictionary<Uri, SubscriptionResource>();
			syncObj = new ReaderWriterLock();
			createNotificationQueueCompleteEvent = new ManualResetEvent(false);

			try {
				// CreateOperation captures the current SynchronizationContext. A failure here is
				// rewrapped with a message that explains why async support is needed.
				asyncOp = AsyncOperationManager.CreateOperation(null);
			} catch (InvalidOperationException e) {
				throw new InvalidOperationException("Application must support asynchronous operation in order to receive notifications.", e);
			}

			// The timers start here, so polling begins with no queue. ReadNotificationQueue
			// returns early until a queue has been created.
			StartTimers();
		}

		/// <summary>
		/// The chained constructor runs first, so the timers are already running when the token
		/// fields are assigned.
		/// </summary>
		public NotificationManager(Uri baseUri, string authToken, AuthenticationTokenType tokenType) : this(baseUri) {
			this.authToken = authToken;
			this.authTokenType = tokenType;
		}

		public NotificationManager(Uri baseUri, string authToken, AuthenticationTokenType tokenType, CookieContainer cookies, string localAuthToken) : this(baseUri, authToken, tokenType) {
			this.cookies = cookies;
			this.localAuthToken = localAuthToken;
		}
		#endregion

        #region properties
		public NotificationQueueResource NotificationQueue {
			get {
				if (disposed) {
					throw new ObjectDisposedException("NotificationManager already disposed.");
				}

				return notificationQueue;
			}
		}

		public int PollingInterval {
			get {
				if (disposed) {
					throw new ObjectDisposedException("NotificationManager already disposed.");
				}
				return pollingInterval;
			}
			set {
				if (disposed) {
					throw new ObjectDisposedException("NotificationManager already disposed.");
				}
				pollingInterval = value;
			}
		}

        #endregion

        #region IDisposable
        /// <summary>
        /// Takes the writer lock so disposal cannot interleave with a tick or callback that is
        /// changing state. The disposed flag makes repeated calls do nothing.
        /// </summary>
        void IDisposable.Dispose() {
            try {
                syncObj.AcquireWriterLock(Timeout.Infinite);

                if (!disposed) {
                    disposed = true;
                    subscriptionRenewalTimer.Dispose();
                    notificationQueueTimer.Dispose();
                }
            } finally {
                syncObj.ReleaseWriterLock();
            }
        }
        #endregion

        #region public methods
		public SubscriptionResource CreateSubscription(Uri resourceLink, SubscriptionResource subscription) {
			if (disposed) {
				throw new ObjectDisposedException("NotificationManager already disposed.");
			}
			if (resourceLink == null) {
				throw new ArgumentNullException("resourceLink");
			}
			if (subscription == null) {
				throw new ArgumentNullException("subscription");
			}

			SubscriptionResource result = null;

			try {
				syncObj.AcquireReaderLock(Timeout.Infinite);
				// A link already in the cache returns the cached resource without any request.
				if (subscriptions.TryGetValue(resourceLink, out result)) {
					return result;
				}
			} finally {
				syncObj.ReleaseReaderLock();
			}

			bool notificationQueueExistsOrPending = false, createNotificationQueueInProgress = false;
			syncObj.AcquireWriterLock(Timeout.Infinite);
			// The flag is true when the queue exists or is being created. Only when both are false
			// does this call create the queue itself, and it marks the creation as in progress under
			// the same lock, so concurrent callers wait for it or park their requests.
			notificationQueueExistsOrPending = (notificationQueue != null || creatingNotificationQueue);
			createNotificationQueueInProgress = (notificationQueue == null && creatingNotificationQueue);
			if (!notificationQueueExistsOrPending) {
				creatingNotificationQueue = true;
				createNotificationQueueCompleteEvent.Reset();
			}
			syncObj.ReleaseWriterLock();

			if (!notificationQueueExistsOrPending) {
				// Creates the queue synchronously. If the server returns nothing,
				// notificationQueue stays null and the method returns null.
				try {
					CreateNotificationQueue(new NotificationQueueResource());
				} finally {
					syncObj.AcquireWriterLock(Timeout.Infinite);
					creatingNotificationQueue = false;
					createNotificationQueueCompleteEvent.Set();
					syncObj.ReleaseWriterLock();
				}
				CreatePendingSubscriptions(CreateRequestContext(typeof(SyndicationItem)));
			} else if (createNotificationQueueInProgress) {
				// if started creating a notification queue, wait for it to be created before
				// proceeding with subscription creation.
				createNotificationQueueCompleteEvent.WaitOne();
			}

			// if notification queue was successfully created, proceed with creating subscription.
			if (notificationQueue != null) {
				// Points the new subscription at this manager's queue before it is sent, so its
				// notifications land where ReadNotificationQueue polls.
				subscription.NotificationQueueLink = notificationQueue.SelfLink;
				result = CreateOrUpdateSubscription(resourceLink, subscription, true);
			}

			return result;
		}

	    public void CreateSubscriptionAsync(Uri resourceLink, SubscriptionResource subscription, Action<SubscriptionResource, SyndicationOperationContext> callback) {
			if (disposed) {
				throw new ObjectDisposedException("NotificationManager already disposed.");
			}
			if (resourceLink == null) {
				throw new ArgumentNullException("resourceLink");
			}
			if (subscription == null) {
				throw new ArgumentNullException("subscription");
			}

			bool notificationQueueExistsOrPending = false, createNotificationQueueInProgress = false, subscriptionExists;
			SubscriptionResource existingSubscription = null;

			try {
				syncObj.AcquireWriterLock(Timeout.Infinite);
				subscriptionExists = subscriptions.TryGetValue(resourceLink, out existingSubscription);
				notificationQueueExistsOrPending = (notificationQueue != null || creatingNotificationQueue);
				createNotificationQueueInProgress = (notificationQueue == null && creatingNotificationQueue);
				// Setting this flag under the same writer lock as the check makes concurrent callers
				// take the pending branch below instead of creating a second queue.
				if (!subscriptionExists && !notificationQueueExistsOrPending) {
					creatingNotificationQueue = true;
					createNotificationQueueCompleteEvent.Reset();
				}
			} finally {
				syncObj.ReleaseWriterLock();
			}

			// An existing subscription is reported at once, on the calling thread, with a
			// fresh context rather than one from a server response. The lock is released first,
			// so the callback may call back into this manager.
			if (subscriptionExists) {
				// subscription already exist.
				SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationItem));
				callback(existingSubscription, context);
				return;
			}

			if (!notificationQueueExistsOrPending) {
				// create notificatoin queue first.

				NotificationQueueResource queue = new NotificationQueueResource();
				Action<SyndicationOperationContext> createQueueCallback = delegate(SyndicationOperationContext responseContext) {
					if (responseContext.WasOperationSuccessful) {
						// notification created. required to be again syncronized to access notificationqueue resource.
						subscription.NotificationQueueLink = notificationQueue.SelfLink;
						// The caller's own subscription is sent first, before the parked ones
						// are drained.
						CreateOrUpdateSubscriptionAsync(resourceLink, subscription, true, callback);
					} else {
						// error creating notification queue.
						callback(null, responseContext);
					}
					CreatePendingSubscriptions(responseContext);
				};
				CreateNotificationQueueAsync(queue, createQueueCallback);
				return;
			} else if (createNotificationQueueInProgress) {
				// notification queue not yet created. Queue the subscription.

				bool parked = false;
				try {
					syncObj.AcquireWriterLock(Timeout.Infinite);
					// A creation that ended since the check above has already handed on the
					// parked requests, so this one is not parked and starts over from the check.
					parked = creatingNotificationQueue;
					if (parked && subscriptionsToCreate == null) {
						subscriptionsToCreate = new Dictionary<Uri, SubscriptionToCreate>();
					}

					// Parks the request until the creation ends and hands it on. Dictionary.Add throws
					// ArgumentException if the same link is already pending, and the finally still
					// releases the lock.
					if (parked) {
						subscriptionsToCreate.Add(resourceLink, new SubscriptionToCreate(subscription, callback));
					}
				} finally {
					syncObj.ReleaseWriterLock();
				}

				if (!parked) {
					CreateSubscriptionAsync(resourceLink, subscription, callback);
				}
				return;
			}

			// Reached only when the queue already exists.
			subscription.NotificationQueueLink = notificationQueue.SelfLink;
			CreateOrUpdateSubscriptionAsync(resourceLink, subscription, true, callback);
		}

		public void UpdateSubscription(Uri resourceLink, SubscriptionResource subscription) {
			if (disposed) {
				throw new ObjectDisposedException("NotificationManager already disposed.");
			}
			if (resourceLink == null) {
				throw new ArgumentNullException("resourceLink");
			}
			if (subscription == null) {
				throw new ArgumentNullException("subscription");
			}
			// The subscription must already point at this manager's queue. The update is sent to
			// the resource's own edit link, so resourceLink is used only as the cache key.
			if (subscription.NotificationQueueLink != notificationQueue.SelfLink) {
				throw new ArgumentException("Invalid notification queue link.", "subscription.NotificationQueueLink");
			}

			CreateOrUpdateSubscription(resourceLink, subscription, false);
		}
        
		public void UpdateSubscriptionAsync(Uri resourceLink, SubscriptionResource subscription, Action<SubscriptionResource, SyndicationOperationContext> callback) {
			if (disposed) {
				throw new ObjectDisposedException("NotificationManager already disposed.");
			}
			if (resourceLink == null) {
				throw new ArgumentNullException("resourceLink");
			}
			if (subscription == null) {
				throw new ArgumentNullException("subscription");
			}
			if (subscription.NotificationQueueLink != notificationQueue.SelfLink) {
				throw new ArgumentException("Invalid notification queue link.", "subscription.NotificationQueueLink");
			}

			CreateOrUpdateSubscriptionAsync(resourceLink, subscription, false, callback);
        }

		public void DeleteSubscription(Uri resourceLink, SubscriptionResource subscription) {
			if (disposed) {
				throw new ObjectDisposedException("NotificationManager already disposed.");
			}
			if (resourceLink == null) {
				throw new ArgumentNullException("resourceLink");
			}
			if (subscription == null) {
				throw new ArgumentNullException("subscription");
			}

			try {
				syncObj.AcquireWriterLock(Timeout.Infinite);
				// Removes only the local cache entry, so renewal and queue-loss recovery stop
				// covering this link. No request is sent to the server. An unknown link throws.
				if (!subscriptions.Remove(resourceLink)) {
					throw new InvalidOperationException("Subscription does not exist.");
				}
			} finally {
				syncObj.ReleaseWriterLock();
			}
        }
        #endregion

        #region private methods
        private void CreateNotificationQueue(NotificationQueueResource resource) {
            SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationItem));
            // Uri resolution is relative: if baseUri has no trailing slash, its last segment is
            // replaced by this path.
            Uri queueUri = new Uri(baseUri, "Mesh/NotificationQueues/");
            SyndicationItem queueItem = AtomPubClient.CreateEntryResource(queueUri, resource.ToSyndicationItem(), context);

            // A null result leaves notificationQueue unchanged. With ThrowOnError off, request
            // failures surface this way rather than as exceptions.
            if (queueItem != null) {
                try {
                    syncObj.AcquireWriterLock(Timeout.Infinite);
                    this.notificationQueue = new NotificationQueueResource(queueItem);
                } finally {
                    syncObj.ReleaseWriterLock();
                }
            }
        }

		private void CreateNotificationQueueAsync(NotificationQueueResource resource, Action<SyndicationOperationContext> callback) {
			Uri queueUri = new Uri(baseUri, "Mesh/NotificationQueues/");
			SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationItem));
			// Runs when the POST completes. On success it stores the queue; whatever the outcome it
			// clears the in-progress flag and signals the event inside the lock's finally. The
			// callback is invoked whether or not the request succeeded.
			AtomPubClient.CreateEntryResourceAsync(queueUri, resource.ToSyndicationItem(), context, delegate(SyndicationItem result, SyndicationOperationContext responseContext) {
				try {
					syncObj.AcquireWriterLock(Timeout.Infinite);
					if (responseContext.WasOperationSuccessful) {
						if (result == null) {
							throw new InvalidOperationException("Create notification queue failed. Server returned null SyndicationItem");
						}

						notificationQueue = new NotificationQueueResource(result);
					}
				} finally {
					creatingNotificationQueue = false;
					createNotificationQueueCompleteEvent.Set();
					syncObj.ReleaseWriterLock();
				}
				callback(responseContext);
			});
		}

		private void UpdateNotificationQueueAsync(NotificationQueueResource resource, Action<SyndicationOperationContext> callback) {
			Uri queueUri = new Uri(baseUri, "Mesh/NotificationQueues/");
			SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationItem));
			// Sends the queue entry, including the watermark set by ReadNotificationQueue, back to
			// the server. This is how read notifications are acknowledged.
			AtomPubClient.UpdateEntryResourceAsync(resource.ToSyndicationItem(), context, delegate(SyndicationItem result, SyndicationOperationContext responseContext) {
				if (responseContext.WasOperationSuccessful) {
					if (result == null) {
						throw new InvalidOperationException("Create notification queue failed. Server returned null SyndicationItem");
					}

					try {
						syncObj.AcquireWriterLock(Timeout.Infinite);
						notificationQueue = new NotificationQueueResource(result);
					} finally {
						syncObj.ReleaseWriterLock();
					}
				}
				callback(responseContext);
			});
		}

		private SubscriptionResource CreateOrUpdateSubscription(Uri resourceLink, SubscriptionResource resource, bool isCreate) {
			SyndicationItem result = null;
			// Subscriptions live under the watched resource. Trailing slashes are trimmed so that
			// both "Feeds/1/" and "Feeds/1" give "Feeds/1/Subscriptions".
			Uri subscriptionUri = new Uri(resourceLink.OriginalString.TrimEnd('/') + "/Subscriptions");
			SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationItem));

			if (isCreate) {
				result = AtomPubClient.CreateEntryResource(subscriptionUri, resource.ToSyndicationItem(), context);
			} else {
				result = AtomPubClient.UpdateEntryResource(resource.ToSyndicationItem(), context);
			}

			SubscriptionResource subscription = null;
			// The cache only stores what the server returned, never the caller's input object.
			if (result != null) {
				subscription = new SubscriptionResource(result);
				UpdateSubscriptionsCache(resourceLink, subscription);
			}

			return subscription;
		}

		private void CreateOrUpdateSubscriptionAsync(Uri resourceLink, SubscriptionResource resource, bool isCreate, Action<SubscriptionResource, SyndicationOperationContext> callback) {
			SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationItem));
			Uri subscriptionUri = new Uri(resourceLink.OriginalString.TrimEnd('/') + "/Subscriptions");
			SyndicationResourceCallback<SyndicationItem> subscriptionCallback = delegate(SyndicationItem result, SyndicationOperationContext responseContext) {
				SubscriptionResource subscription = null;
				// Success is read from the context this method sent. Failure still invokes the
				// callback, with a null subscription.
				if (context.WasOperationSuccessful && result != null) {
					subscription = new SubscriptionResource(result);
					UpdateSubscriptionsCache(resourceLink, subscription);
				}
				callback(subscription, context);
			};

			if (isCreate) {
				AtomPubClient.CreateEntryResourceAsync(subscriptionUri, resource.ToSyndicationItem(), context, subscriptionCallback);
			} else {
				AtomPubClient.UpdateEntryResourceAsync(resource.ToSyndicationItem(), context, subscriptionCallback);
			}
		}

		private void UpdateSubscriptionsCache(Uri resourceLink, SubscriptionResource subscription) {
			try {
				syncObj.AcquireWriterLock(Timeout.Infinite);
				subscriptions[resourceLink] = subscription;
			} finally {
				syncObj.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Hands on every request parked while the queue was being created: each one is re-pointed
		/// at the new queue and sent with its own callback, or, when no queue was created, its
		/// callback gets the failure. The map is emptied under the writer lock and the requests are
		/// handed on after it is released.
		/// </summary>
		private void CreatePendingSubscriptions(SyndicationOperationContext responseContext) {
			List<KeyValuePair<Uri, SubscriptionToCreate>> pendingSubscriptions = new List<KeyValuePair<Uri, SubscriptionToCreate>>();
			try {
				syncObj.AcquireWriterLock(Timeout.Infinite);
				if (subscriptionsToCreate != null) {
					pendingSubscriptions.AddRange(subscriptionsToCreate);
					subscriptionsToCreate.Clear();
				}
			} finally {
				syncObj.ReleaseWriterLock();
			}

			foreach (KeyValuePair<Uri, SubscriptionToCreate> pending in pendingSubscriptions) {
				if (notificationQueue != null) {
					pending.Value.subscription.NotificationQueueLink = notificationQueue.SelfLink;
					CreateOrUpdateSubscriptionAsync(pending.Key, pending.Value.subscription, true, pending.Value.callback);
				} else {
					pending.Value.callback(null, responseContext);
				}
			}
		}

		private void StartTimers() {
			// Both timers wait one full interval before their first tick, then repeat at that
			// period on thread-pool threads.
			notificationQueueTimer = new Timer(ReadNotificationQueue, null, pollingInterval, pollingInterval);
			subscriptionRenewalTimer = new Timer(RenewSubscription, null, subscriptionRenewalInterval, subscriptionRenewalInterval);
		}

        #region ReadNotificationQueue
		private void ReadNotificationQueue(object state) {
			try {
				// The check and the set of readingNotification happen under one writer lock, so
				// overlapping ticks cannot both start a read.
				syncObj.AcquireWriterLock(Timeout.Infinite);
				if (notificationQueue == null || readingNotification) {
					return;
				}
				readingNotification = true;
			} finally {
				syncObj.ReleaseWriterLock();
			}

			SyndicationOperationContext context = CreateRequestContext(typeof(SyndicationFeed));
			AtomPubClient.ReadCollectionResourceAsync(notificationQueue.NotificationsLink, context, delegate(SyndicationFeed responseFeed, SyndicationOperationContext responseContext) {
				if (responseContext.WasOperationSuccessful && responseFeed != null) {
					List<NotificationResource> notifications = new List<NotificationResource>();
					// Each feed entry becomes a NotificationResource, kept in server order.
					foreach (SyndicationItem item in responseFeed.Items) {
						NotificationResource notification = new NotificationResource(item);
						notifications.Add(notification);
					}

					if (notifications.Count > 0) {
						// The last notification's watermark marks how far the queue has been read.
						// Writing it into the queue and updating the server acknowledges
						// everything up to it.
						NotificationResource lastNotification = notifications[notifications.Count - 1];
						notificationQueue.Watermark = lastNotification.Watermark;

						/* 
						 * Acknowledging the notification though operation success does not guarantee that the application
						 * will receive the event. Because it is possible that the following UpdateNotificationQueue callback 
						 * will come in before the application has registered to receive the event.
						 */
						UpdateNotificationQueueAsync(notificationQueue, (ackContext) => {
							syncObj.AcquireWriterLock(Timeout.Infinite);
							// The next poll is allowed only after the acknowledgement returns,
							// whether it succeeded or not.
							readingNotification = false;
							syncObj.ReleaseWriterLock();

							if (ackContext.WasOperationSuccessful) {
								// Only the last notification in the batch is checked for the
								// all-subscriptions-lost type.
								if (lastNotification.Type == NotificationResource.NotificationType.AllSubscriptionsLost) {
									HandleQueueLost();
								}
							}
						});

						// Copying the event delegate first means a handler removed meanwhile
						// cannot turn the check into a null call. The list is posted, not called
						// directly, so handlers run on the captured context.
						Action<IEnumerable<NotificationResource>> eventCallback = NotificationDownloaded;
						if (eventCallback != null) {
							asyncOp.Post(delegate(object callbackState) {
								eventCallback(notifications);
							}, null);
						}
					} else { // no notifications
						readingNotification = false;
					}
				} else { // the poll failed; the next tick polls again
					readingNotification = false;
				}
			});
		}

		private void HandleQueueLost() {
			// Copies the cache under the reader lock so the re-create requests below are sent
			// without holding it.
			Dictionary<Uri, SubscriptionResource> subscrList = new Dictionary<Uri, SubscriptionResource>();
			try {
				syncObj.AcquireReaderLock(Timeout.Infinite);
				foreach (Uri resourceLink in subscriptions.Keys) {
					subscrList.Add(resourceLink, subscriptions[resourceLink]);
				}
			} finally {
				syncObj.ReleaseReaderLock();
			}

			foreach (Uri resourceLink in subscrList.Keys) {
				SubscriptionResource subscription = subscrList[resourceLink];
				// Every cached subscription is re-created against the current queue, then the
				// cache is updated and SubscriptionChanged is posted for each one that succeeds.
				subscription.NotificationQueueLink = notificationQueue.SelfLink;
				CreateOrUpdateSubscriptionAsync(resourceLink, subscription, true, delegate(SubscriptionResource responseResource, SyndicationOperationContext context) {
					if (context.WasOperationSuccessful && responseResource != null) {
						UpdateSubscriptionsCache(resourceLink, responseResource);

						Action<SubscriptionResource> eventCallback = SubscriptionChanged;
						if (eventCallback != null) {
							asyncOp.Post(delegate(object state) {
								eventCallback(responseResource);
							}, null);
						}
					}
				});
			}
		}
        #endregion

		private void RenewSubscription(object state) {
			// Same snapshot as above. Renewal re-sends each cached subscription as an update and
			// stores the server's reply.
			Dictionary<Uri, SubscriptionResource> subscrList = new Dictionary<Uri, SubscriptionResource>();
			try {
				syncObj.AcquireReaderLock(Timeout.Infinite);
				foreach (Uri resourceLink in subscriptions.Keys) {
					subscrList.Add(resourceLink, subscriptions[resourceLink]);
				}
			} finally {
				syncObj.ReleaseReaderLock();
			}

			foreach (Uri resourceLink in subscrList.Keys) {
				SubscriptionResource subscription = subscrList[resourceLink];
				CreateOrUpdateSubscriptionAsync(resourceLink, subscription, false, delegate(SubscriptionResource responseResource, SyndicationOperationContext context) {
					if (context.WasOperationSuccessful && responseResource != null) {
						UpdateSubscriptionsCache(resourceLink, responseResource);
					}
				});
			}
		}

		private SyndicationOperationContext CreateRequestContext(Type typeToDeserialize) {
			// Every request asks for Atom feed content and waits at most one minute.
			SyndicationOperationContext context = new SyndicationOperationContext(typeToDeserialize, new string[] { "application/atom+xml;type=feed" });
			context.DefaultTimeout = TimeSpan.FromMinutes(1);
			// With ThrowOnError off, failures arrive through WasOperationSuccessful rather than
			// exceptions, which is why every callback here checks it.
			context.ThrowOnError = false;
			context.AllowAutoRedirect = true;

			// A Combined token goes in the Authorization header. Any other type is sent, when
			// present, as an AppDelegationToken header.
			if (authTokenType == AuthenticationTokenType.Combined) {
				context.Authorization = authToken;
			} else {
				if (!string.IsNullOrEmpty(authToken)) {
					context.RequestHeaders["AppDelegationToken"] = authToken;
				}
			}

			context.RequestCookies = cookies;
			if (!string.IsNullOrEmpty(localAuthToken)) {
				context.RequestHeaders["LiveFX-Local-Authenticator"] = localAuthToken;
			}

			return context;
		}

		#endregion

		#region private class members
		/// <summary>
		/// A parked asynchronous creation request: the subscription to send and the callback to
		/// report its result to once the queue exists.
		/// </summary>
		private struct SubscriptionToCreate {
			public SubscriptionResource subscription;
			public Action<SubscriptionResource, SyndicationOperationContext> callback;

			public SubscriptionToCreate(SubscriptionResource subscription, Action<SubscriptionResource, SyndicationOperationContext> callback) {
				this.subscription = subscription;
				this.callback = callback;
			}
		}
        #endregion
    }
}
