/*
 * Runs the WWH session on a background thread, where HeartbeatLoop moves between Offline and
 * Online. Offline sends an InitCommand; after each failure it moves to the next server and pauses
 * 10 seconds. Online parses the reply of the previous command, updates the heartbeat delays or
 * collects answers from the function handler, then sends a heartbeat, an init acknowledgement or
 * the collected answers. Status changes and callbacks are raised on the loop thread. StopHeartbeat
 * aborts the running command, signals the stop event and waits for the thread; the same event ends
 * every pause early.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using JALVIVIK.WWH.Client.Commands;
using JALVIVIK.Heartbeat.Interfaces.Dto;
using JALVIVIK.WWH.Client.SSL;

namespace JALVIVIK.WWH.Client;

public class WWHEngine
{
	#region Constants
	/// <summary>
	/// Pause after a failed init or an exception in the loop.
	/// </summary>
	private const int WAIT_TILL_NEXT_SERVER = 10; // seconds
	#endregion Constants

	#region Fields
	static ILogger log = Log.ForContext(typeof(WWHEngine));

	SessionContext context;

	WWHResponseParser parser;

	Thread wwhThread;

	WWHStatus status;

	WWHStatusChangedEventHandler WWHStatusChangedEventHandler;
	WWHJsonRpcCallbackEventHandler WWHJsonRpcCallbackEventHandler;

	bool engineActive = false;

	/// <summary>
	/// Auto-reset, so one Set releases a single WaitOne and clears itself. A Set made while nothing
	/// waits stays pending until the next wait.
	/// </summary>
	private AutoResetEvent evtWwhThreadThreadStop = new AutoResetEvent(false);

	/// <summary>
	/// currentCmd is the command just run. At the end of each pass it becomes lastCmd, whose
	/// ServerResponse drives the next Online pass.
	/// </summary>
	WWHClientCommand lastCmd = null;
	WWHClientCommand currentCmd = null;

	WwhError currentError;

	#endregion Fields

	public WWHEngine(SessionContext context)
	{
		// Registers the check for the whole process through ServicePointManager. Each new engine
		// adds the same delegate once more.
		ServicePointManager.ServerCertificateValidationCallback += SSLVerification.ValidateRemoteCertificate;


		this.context = context;

		parser = new WWHResponseParser();
	}

	public bool StartHeartbeat()
	{
		try
		{
			// A stop signalled while the loop was not waiting stays set; clear it or the new loop
			// ends at its first wait.
			evtWwhThreadThreadStop.Reset();
			wwhThread = new Thread(HeartbeatLoop);
			wwhThread.Start();
		}
		catch (System.Exception ex)
		{
			return false;
		}

		return true;
	}

	public bool StopHeartbeat(bool force)
	{
		if (currentCmd != null)
		{
			currentCmd.Abort();
			currentCmd = null;
		}

		if (wwhThread != null && evtWwhThreadThreadStop != null)
		{
			try
			{
				// A forced stop waits at most 2000 ms before calling Thread.Abort. A normal stop
				// waits on Join with no limit.
				if (force)
				{
					engineActive = false;

					// Stop queues and event loop from internal
					evtWwhThreadThreadStop.Set();

					if (wwhThread.Join(2000) == false)
					{
						wwhThread.Abort();
					}

					// The status is assigned directly, so no status-changed event is raised for
					// this change.
					status = WWHStatus.Offline;

					return true;
				}
				else
				{
					engineActive = false;

					// no force teardown, stop queues only from internal
					evtWwhThreadThreadStop.Set();
					wwhThread.Join();

					status = WWHStatus.Offline;
				}
			}
			catch (System.Exception ex)
			{
				return false;
			}
		}
		// Also returns true when no thread was ever started.
		return true;
	}

	protected void HeartbeatLoop()
	{
		WWHRequestAction nextAction = WWHRequestAction.NothingToDo;

		List<JsonRpcFunctionResponse> jsonRpcFunctionList = new List<JsonRpcFunctionResponse>();

		// Set by the loop thread itself. StopHeartbeat clears it, and the stop event ends any wait
		// in progress.
		engineActive = true;

		while (engineActive)
		{
			// Cleared on each pass, so only the instructions in the previous reply are answered.
			jsonRpcFunctionList.Clear();

			try
			{
				switch (status)
				{
					// Engine is about to initialize first connection, create initial params on WWH server
					case WWHStatus.Offline:
						{
							currentCmd = new InitCommand(context);

							if (currentCmd.Execute() == true) {
								// lastCmd becomes this InitCommand at the end of the pass, so its
								// reply is parsed on the first Online pass.
								UpdateWWHStatus(WWHStatus.Online);
								UpdateCurrentError(false);
							} else {
								UpdateCurrentError(true);

								// Moves to the next server before the pause. WaitOne returning
								// true means a stop was signalled.
								context.NextServer();

								if (evtWwhThreadThreadStop.WaitOne(new System.TimeSpan(0, 0, WAIT_TILL_NEXT_SERVER))) {
									// Main Engine loop shall be terminated
									return;
								}
							}
						}
						break;

					// Engine is about to initialize first connection, wait for WWH server to accept
					case WWHStatus.Initializing:
						{
							UpdateWWHStatus(WWHStatus.Initializing);
						}
						break;

					// Engine Online state
					case WWHStatus.Online:
						{
							// Parse last server response and event dispatching to client
							if (lastCmd != null)
							{
								// The parser returns an empty list for an empty or invalid reply,
								// which leaves nextAction at NothingToDo.
								foreach (var rsp in parser.ParseReponse(lastCmd.ServerResponse))
								{
									switch (rsp.Action)
									{
										case "param":
											{
												switch (rsp.Key)
												{
													case "sdel":
														{
															// Only the first value is used, in seconds
															// multiplied by 1000: "5" gives 5000 ms. A value
															// that is not numeric throws and is handled by the
															// catch below.
															context.HeartbeatDelay.ServerDelay = Convert.ToInt32(rsp.Values[0]) * 1000;
															// The last matching entry decides nextAction. A
															// reply with a cdel param followed by a call entry
															// ends with CallFunction and sends no
															// InitAckCommand.
															nextAction = WWHRequestAction.SetNewDelays;
														}
														break;


													case "cdel":
														{
															context.HeartbeatDelay.ClientDelay = Convert.ToInt32(rsp.Values[0]) * 1000;
															nextAction = WWHRequestAction.SetNewDelays;
														}
														break;
												}
											}
											break;

										case "status":
											{
												// With no handler subscribed the result is null, and
												// null is added to the list as it is.
												jsonRpcFunctionList.Add(processStatusCalls(rsp));

												nextAction = WWHRequestAction.CallFunction;
											}
											break;

										case "set":
											jsonRpcFunctionList.Add(processSetCalls(rsp));

											nextAction = WWHRequestAction.CallFunction;
											break;

										case "call":
											// call entries go through the same handler path as set
											// entries.
											jsonRpcFunctionList.Add(processSetCalls(rsp));

											nextAction = WWHRequestAction.CallFunction;
											break;
									}
								}
							}

							// Send to wwh
							switch (nextAction)
							{
								// delay should be awaited before sending any packet, otherwise delays grows over time because of the delays
								// in the responsing and the timeouts of the server
								case WWHRequestAction.NothingToDo:
									{
										// ClientDelay is in milliseconds but the wait uses whole
										// seconds, so 2500 waits 2 s and 800 waits 0 s. A delay of
										// zero or less sends at once.
										if (context.HeartbeatDelay.ClientDelay > 0 && evtWwhThreadThreadStop.WaitOne(new System.TimeSpan(0, 0, context.HeartbeatDelay.ClientDelay / 1000)))
										{
											// Main Engine loop shall be terminated
											return;
										}

										currentCmd = new HeartbeatCommand(context);

										if (currentCmd.Execute() == false)
										{
											UpdateCurrentError(true);
											// Falling back to Offline makes the next pass run
											// InitCommand again.
											UpdateWWHStatus(WWHStatus.Offline);
										}
										else
										{
											UpdateCurrentError(false);
										}
									}
									break;

								case WWHRequestAction.SetNewDelays:
									{
										// The acknowledgement receives the reply that carried the
										// new delays.
										currentCmd = new InitAckCommand(context, lastCmd.ServerResponse);

										if (currentCmd.Execute() == false)
										{
											UpdateCurrentError(true);
											UpdateWWHStatus(WWHStatus.Offline);
										}
										else
										{
											UpdateCurrentError(false);
										}
									}
									break;

								case WWHRequestAction.CallFunction:
									{
										currentCmd = new JsonRpcAckCommand(context, jsonRpcFunctionList);

										if (currentCmd.Execute() == false)
										{
											UpdateCurrentError(true);
											UpdateWWHStatus(WWHStatus.Offline);
										}
										else
										{
											UpdateCurrentError(false);
										}
									}
									break;
							}
						}
						break;
				}

				// Each pass starts from NothingToDo. lastCmd is taken even after a failure; with
				// status Offline its reply is not parsed.
				nextAction = WWHRequestAction.NothingToDo;				
				lastCmd = currentCmd;
			}

			catch (System.Exception ex)
			{
				// Any exception, including a failed delay conversion, drops the session back to
				// Offline so that the init step runs again after the same pause as a failed init.
				log.Error("WWH heartbeat failed: " + ex.Message);
				// The error is set directly because currentCmd may not have run. lastCmd is
				// cleared so the reply that failed is not parsed again.
				currentError = WwhError.WWH_SERVER_ERROR;
				lastCmd = null;
				currentCmd = null;
				UpdateWWHStatus(WWHStatus.Offline);

				if (evtWwhThreadThreadStop.WaitOne(new System.TimeSpan(0, 0, WAIT_TILL_NEXT_SERVER)))
				{
					// Main Engine loop shall be terminated
					return;
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when currentCmd is null, as happens after StopHeartbeat has dropped it.
	/// </summary>
	private void UpdateCurrentError(bool cmdFailed)
	{
		if (currentCmd == null)
		{
			return;
		}

		if (cmdFailed)
		{
			currentError = currentCmd.Error;
		}
		else 
		{
			currentError = WwhError.WWHOK;
		}
	}

	public WwhError CurrentError
	{
		get
		{
			return currentError;
		}
	}

	public WWHStatus Status
	{
		get
		{
			return status;
		}
	}

	#region ClientInterface
	private JsonRpcFunctionResponse processStatusCalls(WWHServerResponse response)
	{
		WWHFunctionEventArg arg = new WWHFunctionEventArg(response.Action, response.Key, response.Parameter);

		return DispatchWWHFunctionCallbackEvent(arg);
	}

	private JsonRpcFunctionResponse processSetCalls(WWHServerResponse response)
	{
		WWHFunctionEventArg arg = new WWHFunctionEventArg(response.Action, response.Key, response.Parameter);

		return DispatchWWHFunctionCallbackEvent(arg);
	}

	/// <summary>
	/// The old status is read before the assignment so the event carries both values. The event is
	/// raised even when the status does not change.
	/// </summary>
	private void UpdateWWHStatus(WWHStatus newStatus)
	{
		WWHStatusChangedEventArg arg = new WWHStatusChangedEventArg(newStatus, status);

		// set new status
		status = newStatus;

		DispatchWWHStatusChangedEvent(arg);
	}

	public bool SubscribeWWHStatusChangedEvent(WWHStatusChangedEventHandler handler)
	{
		this.WWHStatusChangedEventHandler += handler;
		return true;
	}

	public bool UnsubscribeWWHStatusChangedEvent(WWHStatusChangedEventHandler handler)
	{
		this.WWHStatusChangedEventHandler -= handler;
		return true;
	}

	/// <summary>
	/// Handlers run at once on the calling thread, which for status changes is the loop thread.
	/// </summary>
	public void DispatchWWHStatusChangedEvent(WWHStatusChangedEventArg arg)
	{
		if (this.WWHStatusChangedEventHandler != null)
			this.WWHStatusChangedEventHandler(arg);
	}

	public bool SubscribeWWHFunctionCallbackEvent(WWHJsonRpcCallbackEventHandler handler)
	{
		this.WWHJsonRpcCallbackEventHandler += handler;
		return true;
	}

	public bool UnsubscribeWWHFunctionCallbackEvent(WWHJsonRpcCallbackEventHandler handler)
	{
		this.WWHJsonRpcCallbackEventHandler -= handler;
		return true;
	}

	/// <summary>
	/// With several handlers subscribed, C# invokes them all but returns only the last handler's
	/// result.
	/// </summary>
	public JsonRpcFunctionResponse DispatchWWHFunctionCallbackEvent(WWHFunctionEventArg arg)
	{
		if (this.WWHJsonRpcCallbackEventHandler != null)
		{
			return this.WWHJsonRpcCallbackEventHandler(arg);
		}
		else 
		{ 
			return null; 
		}
	}
	#endregion ClientInterface
}
