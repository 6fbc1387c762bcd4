using Android.Bluetooth;
using Android.Content;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

/// <summary>
/// Контроллер, обращающийся к виртуальному COM-порту сопряженного Bluetooth-устройства
/// </summary>
class SocketConnection : Transport2
{
    private const string SerialPortServiceUuid = "00001101-0000-1000-8000-00805F9B34FB";

    /// <summary>
    /// Контекст Android-приложения
    /// </summary>
    private readonly Context context;

    /// <summary>
    /// Имя Bluetooth-устройства
    /// </summary>
    private readonly string deviceName;

    /// <summary>
    /// Сокет Bluetooth-устройства
    /// </summary>
    private BluetoothSocket socket;

    /// <summary>
    /// Поток для чтения данных с адаптера
    /// </summary>
    private Stream inputStream;

    /// <summary>
    /// Поток для записи данных в адаптер
    /// </summary>
    private Stream outputStream;

    /// <summary>
    /// Поток, производящий чтение-запись
    /// </summary>
    private Thread readThread;

    /// <summary>
    /// Флаг необходимости принудительного завершения потока
    /// </summary>
    private bool stopRequested;

    /// <summary>
    /// Статус подключения к адаптеру
    /// </summary>
    public override bool IsConnected => readThread != null;

    /// <summary>
    /// Событие для принятия данных
    /// </summary>
    public override event EventHandler<DataReceivedEventArgs> DataReceived;

    /// <summary>
    /// Событие для отслеживания разрыва соединения
    /// </summary>
    public event EventHandler Disconnected;

    /// <summary>
    /// Конструктор контроллера
    /// </summary>
    public SocketConnection(Context context, string deviceName)
    {
        if (context == null)
        {
            throw new ArgumentNullException(StringTable.GetString(71496));
        }
        this.context = context;
        if (string.IsNullOrEmpty(deviceName))
        {
            throw new ArgumentException(StringTable.GetString(71528));
        }
        this.deviceName = deviceName;
    }

    /// <summary>
    /// Открытие COM-порта и создания задачи на чтение с него данных
    /// </summary>
    public override void Open()
    {
        // The connection is made inside CreateSocket. If it throws, no fields change and no reader
        // thread starts, so IsConnected stays false.
        socket = CreateSocket(deviceName);
        stopRequested = false;
        outputStream = socket.OutputStream;
        inputStream = socket.InputStream;
        readThread = new Thread(ReadLoop);
        readThread.Name = StringTable.GetString(71676);
        readThread.Start();
    }

    /// <summary>
    /// Разрыв соединения и отмена задачи на чтение
    /// </summary>
    public override void Close()
    {
        // The flag must be set before the socket is closed. Closing the socket unblocks the
        // pending Read in ReadLoop, usually with an exception, and ReadLoop checks this flag to
        // tell a requested close from a dropped link; otherwise Close would also raise
        // Disconnected.
        stopRequested = true;
        socket.Close();
        // Wait for the reader thread to finish before disposing the socket, so ReadLoop never
        // reads from a disposed stream. IsConnected turns false only once readThread is cleared
        // here.
        readThread.Join();
        readThread = null;
        socket.Dispose();
        socket = null;
    }

    /// <summary>
    /// Отправка данных в COM-порт
    /// </summary>
    public override void Write2(byte[] buffer, int offset, int count)
    {
        try
        {
            outputStream.Write(buffer, offset, count);
        }
        catch (Java.IO.IOException iOException)
        {
            // Java I/O errors are rethrown as System.IO.IOException so callers can catch the .NET
            // type. Only the message is carried over.
            throw new IOException(iOException.Message);
        }
    }

    /// <summary>
    /// Создание Bluetooth-сокета
    /// </summary>
    private BluetoothSocket CreateSocket(string deviceName)
    {
        BluetoothManager bluetoothManager = (BluetoothManager)context.GetSystemService(StringTable.GetString(71659));
        BluetoothAdapter adapter = bluetoothManager.Adapter;
        if (adapter == null)
        {
            throw new Exception(StringTable.GetString(71168));
        }
        BluetoothDevice bluetoothDevice = null;
        ICollection<BluetoothDevice> bondedDevices = adapter.BondedDevices;
        // The loop does not stop at a match, so if several bonded devices share the name, the last
        // one listed is used.
        foreach (BluetoothDevice current in bondedDevices)
        {
            if (current.Name == deviceName)
            {
                bluetoothDevice = current;
            }
        }
        if (bluetoothDevice == null)
        {
            throw new Exception(StringTable.GetString(71343) + deviceName + StringTable.GetString(71330));
        }
        BluetoothSocket bluetoothSocket = bluetoothDevice.CreateRfcommSocketToServiceRecord(Java.Util.UUID.FromString(StringTable.GetString(70955)));
        try
        {
            bluetoothSocket.Connect();
            return bluetoothSocket;
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(StringTable.GetString(71073));
            // The connect failure is kept as the inner exception.
            throw new Exception(StringTable.GetString(71073), ex);
        }
    }

    /// <summary>
    /// Задача на циклическое чтение данных из COM-порта
    /// </summary>
    private void ReadLoop()
    {
        // This buffer is reused for every Read. Each chunk is copied into a new array of exactly
        // the bytes read, so listeners can keep it after the next Read overwrites the buffer. For
        // example, a Read of 20 bytes is delivered as a 20-byte array.
        byte[] buffer = new byte[16384];
        byte[] array = default;
        try
        {
            while (!stopRequested)
            {
                int num = inputStream.Read(buffer, 0, buffer.Length);
                // A Read result of zero or less means the stream has ended. The loop then exits
                // and falls through to the disconnect check below.
                if (num <= 0)
                {
                    break;
                }
                // The copy is only made when there are listeners, so with no subscribers the data
                // is dropped.
                if (DataReceived != null)
                {
                    array = new byte[num];
                    Array.Copy(buffer, array, num);
                    DataReceived(this, new DataReceivedEventArgs(array));
                }
            }
        }
        catch (Exception)
        {
        }
        // This check is reached both after an exception and after the stream ends. Only ends that
        // Close did not request are reported.
        if (!stopRequested)
        {
            // The subscriber list is captured on the reader thread, and the delegate posted to the
            // main thread uses that snapshot.
            EventHandler eventHandler = Disconnected;
            if (eventHandler != null)
            {
                AppHost.RunOnMainThread(delegate
                {
                    eventHandler(this, null);
                });
            }
        }
    }
}
