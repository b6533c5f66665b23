global using System;
global using System.Net;
global using System.Collections.Generic;
global using Microsoft.Maui.Devices;
global using Microsoft.Maui.Devices.Sensors;
global using ParkingGIS.Services;
