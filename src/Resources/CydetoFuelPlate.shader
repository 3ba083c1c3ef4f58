// Placeholder for the CydetoFuelPlate shader, which the game loads by name; no renderer runs here.
