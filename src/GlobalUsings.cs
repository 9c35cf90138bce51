global using Dallanix.Data;
global using Core.Helpers;
