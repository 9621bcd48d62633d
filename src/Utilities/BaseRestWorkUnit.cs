/*
 * Provides a base for work units that send one REST call through the injected adapter and sort the
 * outcome into success, retryable failure or abort. ExecuteRestRequest blocks on the adapter's
 * asynchronous call and turns every failure except this unit's own cancellation into a null
 * response. PerformRestProcessing builds on it: it reads the status code, runs the optional
 * post-processing delegate on success, and returns a (status, response) pair. The adapter, token
 * and delegate are fixed at construction and shared by every call a subclass makes.
 */
using Torritix.Client.Framework.Common;
using Torritix.Remediation.Agent.Common.Exceptions;
using Torritix.Remediation.Agent.Common.RestProvider.RestAdapterInterfaces;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Torritix.Remediation.Agent.Common.Utilities
{
    /// <summary>
    /// BaseRestWorkUnit is the base work unit class that supports execution of rest based around a work unit
    /// </summary>
    public abstract class BaseRestWorkUnit : BaseWorkUnit
    {
        /// <summary>
        /// Protected instance of the REST adapter implementation
        /// </summary>
        protected readonly IRemediationRestAdapter RestAdapter;

        /// <summary>
        /// Protected instance of the cancellation token
        /// </summary>
        protected readonly CancellationToken CancelProcessingToken;

        /// <summary>
        /// Callback delegate used post REST request processing. 
        /// This will be executed post successful processing of the REST and would optionally perform any customized processing 
        /// that the work unit would require
        /// </summary>
        public delegate void PostProcessRestResponseDelegate(IRestResponse response);

        /// <summary>
        /// Callback delegate
        /// </summary>
        private readonly PostProcessRestResponseDelegate PerformRestResponsePostProcessing;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="InstanceName"></param>
        /// <param name="log">Provides access to the client logger</param>
        /// <param name="restAdapter">Reference to the REST adapter for communications</param>
        /// <param name="cancelProcessingToken">Reference to the cancellation token used to initiate plugin shutdown</param>
        /// <param name="processingDelegate">Callback used post REST request processing</param>
        protected BaseRestWorkUnit(
            string InstanceName, 
            ILog log,
            IRemediationRestAdapter restAdapter,
            CancellationToken cancelProcessingToken,
            PostProcessRestResponseDelegate processingDelegate) : base(InstanceName, log)
        {
            // Only the adapter is checked here; the token may be default and the delegate may be
            // null, and PerformRestProcessing checks the delegate for null before each use.
            Torritix.Client.Framework.Helper.ValidationUtils.ThrowIfArgumentNull(restAdapter, "restAdapter");

            RestAdapter = restAdapter;
            CancelProcessingToken = cancelProcessingToken;
            PerformRestResponsePostProcessing = processingDelegate;
        }

        /// <summary>
        /// Method used execute the actual REST request processing
        /// </summary>
        /// <param name="apiPath">String value representing the API path to be used</param>
        /// <param name="requestMethod">RestSharp Method - request method</param>
        /// <param name="parameters">If the call has parameters that need to be passed in with the payload,
        /// provide them here</param>
        /// <param name="payload">Object instance that represents the object to be serialized (typically json) 
        /// for this API</param>
        /// <returns>IRestResponse upon successful request completion, null otherwise</returns>
        protected IRestResponse ExecuteRestRequest(string apiPath, Method requestMethod, List<Tuple<string, string>> parameters, object payload)
        {
            const string functionName = "ExecuteRestRequest";
            IRestResponse response = null;

            try
            {
                // Checking before the call means a unit whose token is already cancelled never
                // starts a request, and the caller gets OperationCanceledException instead of a
                // null response.
                this.CancelProcessingToken.ThrowIfCancellationRequested();

                Log.Debug($"[{this.InstanceName}] {functionName} - Performing REST {requestMethod} for {apiPath}");

                // The calling thread blocks until the adapter's task completes;
                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException, so the catch clauses below see the real exception type.
                response = this.RestAdapter.ExecuteRequest(apiPath, requestMethod, parameters, payload, this.CancelProcessingToken)
                    .GetAwaiter()
                    .GetResult();

                if (response != null)
                {
                    Log.Trace($"[{this.InstanceName}] {functionName} - Request completed. StatusCode = {response.StatusCode}");
                }
                else
                {
                    Log.Error($"[{this.InstanceName}] {functionName} - Request completed with invalid response");
                }
            }
            catch (OperationCanceledException OPC) when (OPC.CancellationToken == this.CancelProcessingToken)
            {
                // Only cancellation raised through this unit's own token is rethrown; an
                // OperationCanceledException tied to any other token falls to the general catch
                // below and ends as a null response.
                Log.Error($"[{this.InstanceName}] {functionName}: Canceling...");

                // We need to let the caller know of the cancellation...
                throw;
            }
            catch (Exception ex)
            {
                // Every other exception is logged and swallowed, so callers must treat a null
                // return as failure rather than expect an exception.
                Log.Error($"[{this.InstanceName}] {functionName} - {ex.Message}");
                Log.Trace(ex.ToString());
            }

            return response;
        }

        /// <summary>
        /// Method that implements a mechanism for executing a REST request, consolidating error handling, and allowing
        /// for a provided callback delegate for post-success handling, before returning the result of the processing
        /// </summary>
        /// <param name="apiPath">String value representing the API path to be used</param>
        /// <param name="requestMethod">RestSharp Method - request method</param>
        /// <param name="parameters">If the call has parameters that need to be passed in with the payload,
        /// provide them here</param>
        /// <param name="payload">Object instance that represents the object to be serialized (typically json) 
        /// for this API</param>
        /// <returns>Tuple of Boolean and IRestResponse. Boolean is true to indicate success, false otherwise.
        /// IREstResponse is the response from the REST transaction, if successful, null otherwise</returns>
        protected Tuple<bool, IRestResponse> PerformRestProcessing(string apiPath, Method requestMethod, List<Tuple<string, string>> parameters, object payload)
        {
            const string functionName = "PerformRestProcessing";
            Log.Debug($"[{this.InstanceName}] {functionName} - Begin");

            var status = false;
            // May throw OperationCanceledException on shutdown; it is not caught here, so it
            // passes to the caller of this method.
            var restResponse = ExecuteRestRequest(apiPath, requestMethod, parameters, payload);

            if (restResponse != null)
            {
                Log.Debug($"[{this.InstanceName}] {functionName} - REST response is non-null");

                // The response is non-null. Let's double-check the contents of the response...
                if (restResponse.StatusCode == HttpStatusCode.OK)
                {
                    // Only exactly 200 counts as success; another 2xx code such as 201 or 204
                    // drops through to the final else and aborts the work unit.
                    Log.Debug($"[{this.InstanceName}] {functionName} - REST response indicated success");
                    if (this.PerformRestResponsePostProcessing != null)
                    {
                        try
                        {
                            Log.Debug($"[{this.InstanceName}] {functionName} - Calling into post-processing...");
                            // An exception from the delegate is logged but does not change the
                            // outcome: status still becomes true, because the request itself
                            // succeeded.
                            this.PerformRestResponsePostProcessing.Invoke(restResponse);
                            Log.Debug($"[{this.InstanceName}] {functionName} - Post-processing succeeded...");
                        }
                        catch (Exception ex)
                        {
                            Log.Error($"[{this.InstanceName}] {functionName} - {ex.Message}");
                            Log.Trace(ex.ToString());
                        }
                    }
                    else
                    {
                        Log.Debug($"[{this.InstanceName}] {functionName} - Post-processing method was not provided.");
                    }

                    status = true;
                }
                else if ((restResponse.StatusCode == 0) ||
                         (restResponse.StatusCode == HttpStatusCode.InternalServerError) ||
                         (restResponse.StatusCode == HttpStatusCode.ServiceUnavailable) ||
                         (restResponse.StatusCode == HttpStatusCode.GatewayTimeout))
                {
                    // Status 0 (RestSharp's value when no HTTP response arrived), 500, 503 and 504
                    // are treated as transient: status stays false and the response is still
                    // returned, and no abort is thrown, so the caller may try the unit again.
                    Log.Error($"[{this.InstanceName}] {functionName} - Unable to execute REST request due to network or server issues");
                }
                else
                {
                    // This work unit's processing failed. No need to retry this work unit again...
                    Log.Error($"[{this.InstanceName}] {functionName} - Unexpected error during REST request: {restResponse.StatusCode}");

                    // Any other code, for example 404, throws AbortWorkUnitException, so no tuple
                    // is returned and the unit is not tried again.
                    throw new AbortWorkUnitException("REST request failed processing by the server");
                }
            }
            else
            {
                // A null response from ExecuteRestRequest means the request threw or the adapter
                // returned nothing; the result is (false, null).
                Log.Error($"[{this.InstanceName}] {functionName} - Invalid server response");
            }

            Log.Debug($"[{this.InstanceName}] {functionName} - End");
            // Possible results: (true, response) for 200, (false, response) for the transient
            // codes, (false, null) when no response came back; every other code has already
            // thrown.
            return new Tuple<bool, IRestResponse>(status, restResponse);
        }
    }
}
