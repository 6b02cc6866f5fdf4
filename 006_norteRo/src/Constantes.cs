// The code names the replication constants both as the namespace RepCommon.Constantes
// (`using RepCommon.Constantes;`) and as `Constantes.RepPriorities` / `Constantes.JobTypes`
// under `using RepCommon;` alone: this alias lets the second form name the same namespace.
global using Constantes = RepCommon.Constantes;
