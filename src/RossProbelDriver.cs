/*
 * Drives a crosspoint router over a byte link. It builds route and interrogate commands, sends
 * them one at a time and waits for an acknowledgement. Received chunks collect in a shared buffer,
 * and a background task splits them into ACK, NAK and framed messages. ACK and NAK complete the
 * pending send through a private event. Framed messages are acknowledged and applied to the
 * Sources and Destinations lists, raising change events. Register must be called to connect; each
 * connection refreshes crosspoints and names, and a disconnect cancels any waiting send.
 */
using System.Text;
using Dorrorel_Core.Functions;
using Dorrorel_Core.Interfaces.Communications;
using MelreRex.EndPoints;
using Serilog;

namespace MelreRex
{
    public class RossProbelDriver
    {
        private ILogger _classLogger = Log.Logger.ForContext<RossProbelDriver>();

        public ILogger ClassLogger
        {
            get => _classLogger;
            // Rescopes any assigned logger to this class so its entries carry this context.
            set => _classLogger = value?.ForContext<RossProbelDriver>();
        }

        /// <summary>
        /// Router level placed in every routing and interrogate message this driver builds.
        /// </summary>
        public ushort Level { get; set; } = 1;

        /// <summary>
        /// Both lists hold one more entry than these maxima, because index 0 is the blank route and
        /// numbered entries start at 1.
        /// </summary>
        private ushort _maximumSources = 16;
        private ushort _maximumDestinations = 16;
        /// <summary>
        /// Pause in milliseconds held after an acknowledged message before the next send may start.
        /// </summary>
        public ushort WaitBetweenMessages { get; set; } = 200;
        /// <summary>
        /// Router source number that stands for the blank route: Route sends it in place of source
        /// 0, and incoming tallies naming it are stored as source 0.
        /// </summary>
        public ushort BlankingSource { get; set; } = 17;
        /// <summary>
        /// Replaced on each connect and cancelled on disconnect, so sends queued or waiting at that
        /// moment return false.
        /// </summary>
        private CancellationTokenSource _messageTransmitCancelled;
        private readonly IDorrorelCommunication _communicationDriver;
        /// <summary>
        /// Lets one message be in flight at a time; it is held from before sending until the
        /// response and the pause after it have finished.
        /// </summary>
        private readonly SemaphoreSlim _messageInProgress = new SemaphoreSlim(1, 1);

        public RossProbelDriver(IDorrorelCommunication communicationDriver)
        {
            _messageTransmitCancelled = new CancellationTokenSource();
            ClassLogger.Debug("Constructing Ross Talk Driver");
            _communicationDriver = communicationDriver;
            _communicationDriver.DataReceived += CommunicationDriverOnDataReceived;
            // The lists start as Maximum plus one null slots, which the next two calls replace
            // with real entries, so those calls must run before any other use of the lists.
            Destinations = new List<Destination>(new Destination[MaximumDestinations + 1]);
            Sources = new List<Source>(new Source[MaximumSources + 1]);
            AssignDestinations();
            AssignSources();
        }

        public ushort MaximumSources
        {
            get => _maximumSources;
            // Keeps Sources.Count at value plus one. For example, with 17 entries, setting 8
            // removes indices 16 down to 9 and leaves 9, while setting 20 appends ids 17 to 20 and
            // leaves 21. Growing the list also re-requests source names in the background when
            // connected.
            set
            {
                _maximumSources = value;
                var originalMax = Sources.Count;
                if (value < originalMax)
                {
                    for (int i = originalMax - 1; i > value; i--)
                    {
                        Sources.RemoveAt(i);
                    }
                }
                else if (value >= originalMax)
                {
                    for (int i = originalMax; i <= value; i++)
                    {
                        Sources.Insert(i, new Source {Id = (ushort) i});
                    }

                    if (_communicationDriver.IsConnected)
                    {
                        Task.Run(UpdateSourceInfo);
                    }
                }
            }
        }

        public ushort MaximumDestinations
        {
            get => _maximumDestinations;
            // Resizes the same way as MaximumSources, keeping Destinations.Count at value plus
            // one; growing it re-reads crosspoints and destination names when connected. Entries
            // below the new limit keep their names and routes.
            set
            {
                _maximumDestinations = value;
                var originalMax = Destinations.Count;
                if (value < originalMax)
                {
                    for (int i = originalMax - 1; i > value; i--)
                    {
                        Destinations.RemoveAt(i);
                    }
                }
                else if (value >= originalMax)
                {
                    for (int i = originalMax; i <= value; i++)
                    {
                        Destinations.Insert(i, new Destination {Id = (ushort) i});
                    }

                    if (_communicationDriver.IsConnected)
                    {
                        Task.Run(UpdateDestinationInfo);
                    }
                }
            }
        }

        public List<Destination> Destinations { get; }
        public List<Source> Sources { get; }

        /// <summary>
        /// Raised from the parsing task for every applied dump tally and destination name, and for
        /// single route messages only when the source actually changes.
        /// </summary>
        public event EventHandler<DestinationChangedEventArgs> DestinationChanged;

        private void AssignDestinations()
        {
            for (ushort id = 0; id < Destinations.Count; id++)
            {
                Destinations[id] = new Destination
                {
                    Id = id,
                    Name = "",
                    CurrentSource = 0
                };
            }
        }

        private void AssignSources()
        {
            for (ushort id = 0; id < Sources.Count; id++)
            {
                Sources[id] = new Source
                {
                    Id = id,
                    Name = ""
                };
            }
            // Slot 0 is the blank route that source 0 refers to in Route and in tallies that
            // report BlankingSource.
            Sources[0].Name = "Blank";
        }

        /// <summary>
        /// Holds bytes received but not yet consumed; a partial message stays here until later
        /// chunks complete it.
        /// </summary>
        private readonly List<byte> _buffer = new List<byte>();
        private readonly object _receiveProcessLock = new object();

        /// <summary>
        /// Returns true only when the router acknowledges the route. It returns false for an
        /// out-of-range pair, no connection, a NAK, a timeout or a disconnect. Destinations is not
        /// touched here; it changes only through incoming crosspoint messages.
        /// </summary>
        public async Task<bool> Route(ushort source, ushort destination)
        {
            if (!ValidateSourceDestination(source, destination))
            {
                return false;
            }

            if (source == 0)
            {
                source = BlankingSource;
            }

            ClassLogger.Debug("Routing Source {Source} to Destination {Destination}", source, destination);

            var messageBytes = Functions.GetRoutingMessage(source, destination, Level).ToArray();

            return await SendMessageWithResponse(messageBytes);
        }

        public event EventHandler<SourceChangedEventArgs> SourceChanged;
        /// <summary>
        /// Raised with true for an ACK and false for a NAK; SendMessageWithResponse listens on it
        /// to finish the pending send.
        /// </summary>
        private event EventHandler<bool> ResponseReceived;

        private void CommunicationDriverOnDataReceived(object sender, DataReceivedEventArgs dataReceived)
        {
            ClassLogger.Verbose("Received Data: [{Data}]", dataReceived.ByteArray.ByteArrayToMixAscii());

            lock (_buffer)
            {
                _buffer.AddRange(dataReceived.ByteArray);
            }

            // Counts the bytes removed from the snapshot so the same number can be trimmed from
            // the front of the shared buffer after parsing. Bytes appended in the meantime stay
            // for the next pass.
            var bytesConsumed = 0;
            // Parsing runs off the receive thread; the lock keeps chunks from being parsed at the
            // same time. The buffer itself is appended, copied and trimmed under its own lock.
            Task.Run(() =>
            {
                lock (_receiveProcessLock)
                {
                    // Parses a copy so new chunks can be appended while this one is handled.
                    var bytesToParse = new List<byte>();
                    lock (_buffer)
                    {
                        bytesToParse.AddRange(_buffer);
                    }
                    if (bytesToParse.Count == 0)
                    {
                        return;
                    }

                    ClassLogger.Verbose("Message To Process: [{MessageToProcess}]",
                        bytesToParse.ToArray().ByteArrayToMixAscii());
                    bool foundMessage;
                    do
                    {
                        foundMessage = false;
                        // commandLength is the number of bytes from the snapshot start through the
                        // end of the first complete framed message, or 0 when none is complete
                        // yet.
                        var (commandLength, commandBytes) = GetCommand(bytesToParse);
                        // An ACK or NAK after a complete framed message waits until that message
                        // is handled.
                        var ackPos = Functions.GetDelimiterPosition(bytesToParse, Functions.ACK);
                        if (ackPos >= 0 && (commandLength == 0 || ackPos < commandLength))
                        {
                            ClassLogger.Debug("Processing ACK: {Ack}", Functions.ACK.ByteArrayToMixAscii());
                            ResponseReceived?.Invoke(this, true);
                            // Drops everything up to and including the two-byte ACK, so stray
                            // bytes before it are discarded too.
                            bytesToParse.RemoveRange(0, ackPos + 2);
                            foundMessage = true;
                            bytesConsumed += ackPos + 2;
                            continue;
                        }


                        var nakPos = Functions.GetDelimiterPosition(bytesToParse, Functions.NAK);
                        if (nakPos >= 0 && (commandLength == 0 || nakPos < commandLength))
                        {
                            ClassLogger.Debug("Processing NAK: {Nak}", Functions.NAK.ByteArrayToMixAscii());
                            ResponseReceived?.Invoke(this, false);
                            bytesToParse.RemoveRange(0, nakPos + 2);
                            foundMessage = true;
                            bytesConsumed += nakPos + 2;
                            continue;
                        }
                        // A complete frame is handled, then its bytes and any stray bytes before
                        // it are dropped from the snapshot.
                        if (commandLength > 0)
                        {
                            ProcessMessage(commandBytes);
                            bytesToParse.RemoveRange(0, commandLength);
                            bytesConsumed += commandLength;
                            foundMessage = true;

                            continue;
                        }
                        ClassLogger.Verbose("Message Left to Parse [{Message}]",bytesToParse.ToArray().ByteArrayToMixAscii());
                    } while (foundMessage && bytesToParse.Count > 0);
                    lock (_buffer)
                    {
                        _buffer.RemoveRange(0, bytesConsumed);
                    }
                }
            });
        }

        /// <summary>
        /// Finds the first complete framed message and returns its length from the list start, plus
        /// its payload with RemoveDoubleTens applied. The payload skips two bytes at each delimiter
        /// position. For example, a start at 3 and an end found 7 bytes later give endOfMessage 10,
        /// a payload of indices 5 to 9 and a returned length of 12.
        /// </summary>
        private (int, List<byte>) GetCommand(IEnumerable<byte> message)
        {
            var bytesList = message.ToList();
            var startOfMessage = Functions.GetDelimiterPosition(bytesList, Functions.START_OF_MESSAGE);
            // The end is searched from the start, so stray bytes before the start, an end
            // delimiter among them, are consumed with the message.
            var endOfMessage = startOfMessage < 0 ? -1 : startOfMessage + Functions.GetDelimiterPosition(bytesList.GetRange(startOfMessage, bytesList.Count - startOfMessage), Functions.END_OF_MESSAGE);
            // When no end is found, the inner search yields -1, so endOfMessage becomes
            // startOfMessage minus one. The last test catches that case, and endOfMessage < 0
            // catches it when the start is at 0.
            if (startOfMessage < 0 || endOfMessage < 0 || endOfMessage < startOfMessage)
            {
                return (0, new List<byte>());
            }

            var commandBytes = bytesList.GetRange(startOfMessage + 2, endOfMessage - startOfMessage - 2);
            commandBytes.RemoveDoubleTens();
            return (endOfMessage + 2, commandBytes);
        }

        private void ProcessMessage(List<byte> message)
        {
            ClassLogger.Debug("Processing message [{Message}]", message.ToArray().ByteArrayToMixAscii());
            // An invalid command is answered with NAK and dropped. A valid one is answered with
            // ACK before it is applied, and command bytes not listed below are acknowledged and
            // ignored.
            if (!Functions.ValidateCommand(message))
            {
                ClassLogger.Warning("Message malformed. Skipping");
                _communicationDriver.SendAsync(Functions.NAK);
                return;
            }

            _communicationDriver.SendAsync(Functions.ACK);

            var command = (CommandByte) message.ElementAt(0);
            switch (command)
            {
                case CommandByte.IndividualCrosspointStatusMessage:
                    ProcessCrosspointMessage(message);
                    break;
                case CommandByte.SourceNamesResponse:
                    ProcessSourceName(message);
                    break;
                case CommandByte.DestinationNamesResponse:
                    ProcessDestinationName(message);
                    break;
                case CommandByte.AllSourcesSourcesStatusResponse:
                    ProcessCrosspointDump(message);
                    break;
            }
        }

        /// <summary>
        /// Reads the destination count from byte 2 and the zero-based first destination from byte
        /// 4, then one source byte every two bytes from byte 6. For example, with byte 4 equal to
        /// 4, tally 1 reads byte 8 and sets destination 6. Each source byte is made one-based, and
        /// every applied tally raises DestinationChanged even when the route is unchanged.
        /// </summary>
        private void ProcessCrosspointDump(IReadOnlyCollection<byte> message)
        {
            ClassLogger.Debug("--Received Crosspoint Dump Message");
            if (message.Count < 5)
            {
                ClassLogger.Warning("Crosspoint dump message too short. Skipping");
                return;
            }

            // Each dump message carries its own zero-based first destination, so tally i belongs
            // to destination firstDestination plus i plus 1.
            var firstDestination = (ushort) message.ElementAt(4);
            var numberDestinations = (ushort) message.ElementAt(2);
            for (int i = 0; i < numberDestinations; i++)
            {
                var currentOffset = i * 2;
                var destination = firstDestination + i + 1;
                // The first tally that runs past the message or out of range ends the whole dump
                // rather than being skipped.
                if (currentOffset + 6 >= message.Count)
                {
                    return;
                }

                var source = message.ElementAt(currentOffset + 6) + 1;
                if (destination >= Destinations.Count)
                {
                    return;
                }

                // Translating BlankingSource before the range check lets the blank route pass even
                // when BlankingSource is above MaximumSources, as with the defaults 17 and 16.
                if (source == BlankingSource)
                {
                    source = 0;
                }
                if (source >= Sources.Count)
                {
                    return;
                }

                ClassLogger.Debug("  --New Route Source:[{Name}] Destination:[{Id}] ]", source, destination);
                Destinations[destination].CurrentSource = (ushort) source;
                DestinationChanged?.Invoke(this, new DestinationChangedEventArgs
                {
                    Name = Destinations[destination].Name,
                    Id = Destinations[destination].Id,
                    CurrentSource = Destinations[destination].CurrentSource
                });
            }
        }

        /// <summary>
        /// Names arrive in fixed 12-byte fields from byte 6, with the zero-based first destination
        /// in byte 4 and the count in byte 5. For example, name i = 2 reads bytes 30 to 41 and
        /// needs at least 42 bytes; with byte 4 equal to 10 it goes to destination 13. Names are
        /// decoded as Latin-1 and trimmed of surrounding whitespace.
        /// </summary>
        private void ProcessDestinationName(List<byte> message)
        {
            ClassLogger.Debug("--Received Destination Names Update");
            if (message.Count < 6)
            {
                ClassLogger.Warning("Destination names message too short. Skipping");
                return;
            }

            var destinationOffset = (ushort) message.ElementAt(4);
            var numberOfNames = (ushort) message.ElementAt(5);
            for (int i = 0; i < numberOfNames; i++)
            {
                // A count larger than the message holds stops at the last whole field instead of
                // reading past the end.
                if (i * 12 + 6 + 12 > message.Count)
                {
                    return;
                }

                var nameBytes = message.GetRange(i * 12 + 6, 12).ToArray();
                var newName = Encoding.GetEncoding("Latin1").GetString(nameBytes);
                var currentDestination = (ushort) (destinationOffset + i + 1);
                if (currentDestination >= Destinations.Count)
                {
                    return;
                }

                ClassLogger.Debug("  --Received Destination-[{Id}] Name:[{Name}]", currentDestination, newName);
                Destinations[currentDestination].Name = newName.Trim();
                DestinationChanged?.Invoke(this, new DestinationChangedEventArgs
                {
                    Name = Destinations[currentDestination].Name,
                    Id = Destinations[currentDestination].Id,
                    CurrentSource = Destinations[currentDestination].CurrentSource
                });
            }
        }

        /// <summary>
        /// Works like ProcessDestinationName, but for sources: 12-byte Latin-1 fields from byte 6,
        /// the zero-based offset in byte 4 and the count in byte 5. Each name is stored one-based,
        /// trimmed and announced through SourceChanged.
        /// </summary>
        private void ProcessSourceName(List<byte> message)
        {
            ClassLogger.Debug("--Received Source Names Update");
            if (message.Count < 6)
            {
                ClassLogger.Warning("Source names message too short. Skipping");
                return;
            }

            var sourceOffset = (ushort) message.ElementAt(4);
            var numberOfNames = (ushort) message.ElementAt(5);
            for (int i = 0; i < numberOfNames; i++)
            {
                if (i * 12 + 6 + 12 > message.Count)
                {
                    return;
                }

                var nameBytes = message.GetRange(i * 12 + 6, 12).ToArray();
                var newName = Encoding.GetEncoding("Latin1").GetString(nameBytes);
                var currentSource = sourceOffset + i + 1;
                if (currentSource >= Sources.Count)
                {
                    return;
                }

                ClassLogger.Debug("  --Received Source-[{Id}] Name:[{Name}]", currentSource, newName);
                Sources[currentSource].Name = newName.Trim();
                SourceChanged?.Invoke(this, new SourceChangedEventArgs
                {
                    Name = Sources[currentSource].Name,
                    Id = Sources[currentSource].Id
                });
            }
        }

        /// <summary>
        /// Reads one tally: byte 3 is the zero-based destination and byte 4 the zero-based source,
        /// and both are made one-based. For example, bytes of 0 and 16 give destination 1 and
        /// source 17, which the default BlankingSource turns into 0, the blank route.
        /// </summary>
        private void ProcessCrosspointMessage(IReadOnlyCollection<byte> message)
        {
            ClassLogger.Debug("--Received Route Message");
            if (message.Count < 5)
            {
                ClassLogger.Warning("Route message too short. Skipping");
                return;
            }

            var destination = (ushort) (message.ElementAt(3) + 1);
            var source = (ushort) (message.ElementAt(4) + 1);
            if (source == BlankingSource)
            {
                source = 0;
            }

            if (destination >= Destinations.Count)
            {
                return;
            }

            if (source >= Sources.Count)
            {
                return;
            }

            // A repeated tally for an unchanged route raises no event.
            if (Destinations[destination].CurrentSource == source)
            {
                return;
            }

            Destinations[destination].CurrentSource = source;
            ClassLogger.Debug("  --Source-[{Source}] to Destination-[{Destination}] ", source, destination);

            DestinationChanged?.Invoke(this, new DestinationChangedEventArgs
            {
                Name = Destinations[destination].Name,
                Id = Destinations[destination].Id,
                CurrentSource = Destinations[destination].CurrentSource
            });
        }

        /// <summary>
        /// Subscribes before connecting so the handler is in place for any connection notification,
        /// which starts the initial refresh.
        /// </summary>
        public void Register()
        {
            ClassLogger.Debug("Registering Ross Probel Driver");
            _communicationDriver.ConnectionChanged += CommunicationDriverOnConnectionChanged;
            _communicationDriver.Connect();
        }

        /// <summary>
        /// Reverses Register: the handler is removed first, so the disconnect that follows is not
        /// handled by this driver.
        /// </summary>
        public void Unregister()
        {
            ClassLogger.Debug("Unregistering Ross Probel Driver");
            _communicationDriver.ConnectionChanged -= CommunicationDriverOnConnectionChanged;
            _communicationDriver.Disconnect();
        }

        /// <summary>
        /// On disconnect, cancels the current token, which ends any waiting send. On connect, a
        /// fresh token must come first, since a cancelled one makes every send return false. It
        /// then refreshes crosspoints, destination names and source names in that order, each
        /// awaited.
        /// </summary>
        private async void CommunicationDriverOnConnectionChanged(object sender, ConnectionChangedEventArgs connection)
        {
            ClassLogger.Debug("Connection to communication driver changed to {IsConnected}", connection.IsConnected);
            if (!connection.IsConnected)
            {
                ClassLogger.Verbose("Connection to Ross Probel Driver lost");
                _messageTransmitCancelled.Cancel();
                return;
            }

            ClassLogger.Verbose("Ross Probel Driver Connected");
            _messageTransmitCancelled = new CancellationTokenSource();
            await UpdateDestinationInfo();
            await UpdateSourceInfo();
        }

        /// <summary>
        /// Sends one message and waits up to 1000 ms for its ACK or NAK, or until disconnect.
        /// Returns true only for an ACK followed by an uncancelled WaitBetweenMessages pause. Every
        /// path that acquired _messageInProgress releases it once; a wait cancelled before
        /// acquiring returns without releasing.
        /// </summary>
        private async Task<bool> SendMessageWithResponse(byte[] message)
        {
            if (!_communicationDriver.IsConnected)
            {
                ClassLogger.Verbose("Communication Driver is not connected. Message not sent");
                return false;
            }
            try
            {
                await _messageInProgress.WaitAsync(_messageTransmitCancelled.Token);
                // A token cancelled just after the semaphore was granted still flushes this
                // message, so queued sends are not transmitted after a disconnect.
                if (_messageTransmitCancelled.Token.IsCancellationRequested)
                {
                    ClassLogger.Verbose("Disconnection Detected. Flushing Pending Messages");
                    _messageInProgress.Release();
                    return false;
                }
            }
            catch (OperationCanceledException)
            {
                ClassLogger.Verbose("Disconnected. Flushing Messages");
                return false;
            }

            // Three completions race below: the response from ResponseReceived, the one-second
            // timer and the disconnect token.
            var getMessageTask = new TaskCompletionSource<bool>();
            var timeoutToken = new CancellationTokenSource(1000);
            var timeout = new TaskCompletionSource<bool>();
            var cancelledMessage = new TaskCompletionSource<bool>();
            timeoutToken.Token.Register(() => { timeout.SetResult(true); });
            using var cancelledRegistration = _messageTransmitCancelled.Token.Register(() => { cancelledMessage.SetResult(true); });
            void MessageReceivedHandler(object sender, bool e)
            {
                getMessageTask.SetResult(e);
                ResponseReceived -= MessageReceivedHandler;
            }

            // The handler is attached before sending so a fast reply still completes this send; it
            // detaches itself after one response.
            ResponseReceived += MessageReceivedHandler;
            var messageTask = getMessageTask.Task;
            try
            {
                ClassLogger.Verbose("Sending message {Message}", message.ByteArrayToMixAscii());
                await _communicationDriver.SendAsync(message);
            }
            catch (Exception ex)
            {
                ClassLogger.Error(ex, "Error while sending message");
                _messageInProgress.Release();
                return false;
            }

            var result = await Task.WhenAny(messageTask, timeout.Task, cancelledMessage.Task);
            if (result == timeout.Task)
            {
                ClassLogger.Error("Timed Out waiting for response on message {Message}", message.ByteArrayToMixAscii());
                _messageInProgress.Release();
                return false;
            }

            if (result == cancelledMessage.Task)
            {
                ClassLogger.Verbose("Cancelling waiting for response on message {Message}",
                    message.ByteArrayToMixAscii());
                _messageInProgress.Release();
                return false;
            }

            // A NAK completes the response with false.
            if (!messageTask.Result)
            {
                ClassLogger.Error("Bad Response Message");
                _messageInProgress.Release();
                return false;
            }

            try
            {
                // Holding the semaphore through this pause spaces consecutive messages by at least
                // WaitBetweenMessages. A disconnect during the pause returns false even though the
                // message was acknowledged.
                await Task.Delay(WaitBetweenMessages, _messageTransmitCancelled.Token);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            finally
            {
                _messageInProgress.Release();
            }
            return true;
        }

        /// <summary>
        /// Awaits each request in turn, crosspoint dump first and destination names second. Each
        /// result only reports delivery; the data arrives later through the receive path.
        /// </summary>
        private async Task UpdateDestinationInfo()
        {
            var message = Functions.GetInterrogateAllCrosspointsMessage(Level).ToArray();
            await SendMessageWithResponse(message);
            var destinationMessage = Functions.GetInterrogateAllDestinationNamesMessage(Level).ToArray();
            await SendMessageWithResponse(destinationMessage);
        }

        private Task UpdateSourceInfo()
        {
            var message = Functions.GetInterrogateAllSourceNamesMessage(Level).ToArray();
            return SendMessageWithResponse(message);
        }

        /// <summary>
        /// Source 0 is allowed because it means the blank route; destination 0 is rejected because
        /// incoming messages never address that slot.
        /// </summary>
        private bool ValidateSourceDestination(ushort source, ushort destination)
        {
            if (source > MaximumSources)
            {
                ClassLogger.Error("Source {Source} is outside the MaximumSources range of {MaximumSources}", source,
                    MaximumSources);
                return false;
            }

            if (destination == 0 || destination > MaximumDestinations)
            {
                ClassLogger.Error("Destination {Destination} is outside the MaximumDestinations range of {MaximumDestinations}", destination, MaximumDestinations);
                return false;
            }

            return true;
        }
    }
}
