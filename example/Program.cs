/*
 * Registers hybrid clock services with device 1 as the default, prints three packed IDs for that
 * device and one for device 2, then unpacks the last ID back into its date, counter and device.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using QuaveTia.Utilities.Clock;

var provider = new ServiceCollection()
    .AddHybridClockServices(o => o.DefaultDeviceIndex = 1)
    .BuildServiceProvider();

var clock = provider.GetRequiredService<IHybridClock>();
var serializer = provider.GetRequiredService<IHybridTimeSerializer>();

for (var i = 0; i < 3; i++)
{
    Console.WriteLine($"device 1: {clock.NextSerialized()}");
}

var last = clock.NextSerialized(2);
Console.WriteLine($"device 2: {last}");

var id = serializer.Deserialize(last);
Console.WriteLine($"unpacked: date {id.DeviceDate:O}, counter {id.Counter}, device {id.DeviceIndex}");
